using UnityEngine;

// TabPageBase 的一个标签页视图: 显示时 Refresh, 被切走时 OnHide
public class TabSubviewBase : MonoBehaviour
{
    public virtual void Refresh()
    {
    }

    public virtual void OnHide()
    {
    }
}
