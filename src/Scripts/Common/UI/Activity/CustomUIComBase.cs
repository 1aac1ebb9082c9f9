using UnityEngine;

// 可嵌进窗口的界面组件, 窗口进入时 OnEnter
public class CustomUIComBase : MonoBehaviour
{
    public virtual void OnEnter()
    {
    }
}
