using UnityEngine;

// 界面上展示光环特效
public class HaloDisplay : MonoBehaviour
{
    private GameObject halo;
    private bool _isPause;

    public bool isPause
    {
        get { return _isPause; }
        set
        {
            _isPause = value;
            ParticleVector pv = halo != null ? halo.GetComponent<ParticleVector>() : null;
            if (pv != null)
            {
                if (value) pv.Stop();
                else pv.Play();
            }
        }
    }

    public void Display(string path, float depth = 0)
    {
        Clear();
        halo = GameObjectPool.Instantiate(path, transform, new Vector3(0, 0, depth));
        isPause = _isPause;
    }

    public void Clear()
    {
        if (halo != null)
        {
            GameObjectPool.Recycle(halo);
            halo = null;
        }
    }
}
