using UnityEngine;

// 切换页面: 旧页面退出并隐藏, 新页面显示并进入
public static class MyPageSwitcher
{
    public static void Switch(MyPage from, MyPage to, SwitchTransitionType transition)
    {
        if (from != null)
        {
            from.SendMessage("OnExit", null, SendMessageOptions.DontRequireReceiver);
            from.gameObject.SetActive(false);
        }
        to.gameObject.SetActive(true);
        to.SendMessage("OnEnter", null, SendMessageOptions.DontRequireReceiver);
    }
}
