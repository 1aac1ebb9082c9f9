using Xunit;

public class CoreRulesTests
{
    [Fact]
    public void AnAlertRunsItsActionOnOkAndItsWindowComesBackFromThePool()
    {
        GameScene.Load();
        bool done = false;
        Alert first = Alert.Init("first", () => done = true);
        UICamera.Tap(first.btn_ok.gameObject);
        Assert.True(done && !first.gameObject.activeSelf);

        Alert second = Alert.Init("second");
        Assert.Same(first, second);
        Assert.True(second.gameObject.activeSelf && second.info_txt.text == "second" && second.okAction == null);
        UICamera.Tap(second.btn_close.gameObject);
        Assert.False(second.gameObject.activeSelf);
    }

    [Fact]
    public void AccountFormsTakePhonesAndEmailsOnlyInTheirShapeAndNamesLoseTheirMarkup()
    {
        Assert.True(MyUtils.IsChinesePhone("13800138000") && !MyUtils.IsChinesePhone("1380013800") && !MyUtils.IsChinesePhone("23800138000"));
        Assert.True(MyUtils.IsEmail("ann.b@mail.example.cn") && !MyUtils.IsEmail("ann@mail") && !MyUtils.IsEmail("ann.mail.cn"));
        Assert.Equal("Ann[b", MyUtils.ClearSuspectedBBCode("[ff0000]Ann[-][b"));
    }
}
