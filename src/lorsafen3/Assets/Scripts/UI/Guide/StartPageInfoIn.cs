/// <summary>
/// 开始界面的输入信息
/// </summary>
public class StartPageInfoIn
{
    public bool isLogged;
    public string nickname;
    public string entrance;
    public bool isGuest;
    public bool needVersionUpgrade;

    //还没选过服务器时需要先选服
    public bool needServerSelector
    {
        get { return string.IsNullOrEmpty(BraneVioConfig.GameServer); }
    }

    public StartPageInfoIn(bool isLogged, string nickname, string entrance)
    {
        this.isLogged = isLogged;
        this.nickname = nickname;
        this.entrance = entrance;
    }
}
