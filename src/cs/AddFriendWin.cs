using UnityEngine;

/// <summary>
/// 添加好友/黑名单: 用 InputWin 输入玩家ID
/// </summary>
public static class AddFriendWin
{
    public static void Init(FriendList.FriendTab tab)
    {
        bool black = tab == FriendList.FriendTab.TabBlack;
        InputWin.Init(Localization.Get(black ? "add-blacklist" : "add-friend"), string.Empty, UIInput.InputType.Standard, (w) =>
        {
            string id = w.content_txt.value.Trim();
            if (!MyUtils.IsInt(id))
            {
                Alert.Init(Localization.Get("player-id-invalid"));
                return;
            }
            WebSocketClient.instance.FriendRequest(id, black ? "black" : "id", (bool s) =>
            {
                if (s)
                {
                    MyPage.RootPopDown(string.Empty);
                }
                return false;
            });
        }, null);
    }
}
