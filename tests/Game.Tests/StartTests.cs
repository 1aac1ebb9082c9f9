using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartGoesToTheTitlePageAndATapRunsItsButton()
    {
        HUD hud = GameScene.Load();
        Assert.Equal("StartPage", MyPage.root.currentPage.name);
        StartPageRoot title = MyPage.root.currentPage.GetComponent<StartPageRoot>();
        Assert.True(GameScene.Until(() => title.btn_single_game.gameObject.activeInHierarchy));

        UICamera.Tap(title.btn_setting.gameObject);
        Assert.True(MyPage.HasPopup("SettingsWin"));
    }
}
