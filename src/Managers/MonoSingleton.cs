using UnityEngine;
using System.Runtime.CompilerServices;

public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static object _lock = new object();
    private static T s_instance;
    private static bool applicationIsQuitting = false;
    /// <summary>
    /// The flag is static per T, so once any T is destroyed, Instance returns null for that T for
    /// the rest of the run.
    /// </summary>
    public void OnDestroy()
    {
        applicationIsQuitting = true;
    }


    /// <summary>
    /// Access singleton instance through this propriety.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (applicationIsQuitting)
            {
                return null;
            }

            lock (_lock)
            {
                if (s_instance == null)
                {
                    // Search for existing instance.
                    s_instance = (T)FindObjectOfType(typeof(T));

                    // When several instances exist, one found instance is cached and returned. No
                    // new object is created or made persistent.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        return s_instance;
                    }

                    // Create new instance if one doesn't already exist.
                    if (s_instance == null)
                    {
                        // Need to create a new GameObject to attach the singleton to.
                        var singletonObject = new GameObject();
                        // AddComponent runs T's Awake before the name is set.
                        s_instance = singletonObject.AddComponent<T>();
                        singletonObject.name = "(singleton) " + typeof(T);

                        // Make instance persistent.
                        DontDestroyOnLoad(singletonObject);
                    }
                }

                return s_instance;
            }
        }
    }
}
