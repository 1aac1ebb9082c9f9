using UnityEngine;

// 弹出窗口显示在当前页面之上, 收起时隐藏
public static class MyPagePopuper
{
    public static void Popup(MyPage page, PopupTransitionType transition)
    {
        page.gameObject.SetActive(true);
        page.SendMessage("OnEnter", null, SendMessageOptions.DontRequireReceiver);
    }

    public static void Popdown(MyPage page, PopupTransitionType transition)
    {
        if (page != null)
        {
            page.gameObject.SetActive(false);
        }
    }
}
