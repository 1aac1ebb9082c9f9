using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartGoesToTheTitlePageAndATapRunsItsButton()
    {
        GameScene.ToTitle();
        Assert.Equal("StartPage", MyPage.root.currentPage.name);
        StartPageRoot title = MyPage.root.currentPage.GetComponent<StartPageRoot>();
        Assert.True(GameScene.FramesUntil(() => title.btn_single_game.gameObject.activeInHierarchy));

        UICamera.Tap(title.btn_setting.gameObject);
        Assert.True(MyPage.HasPopup("SettingsWin"));
    }
}
