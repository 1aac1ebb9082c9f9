public class LoginHelper : Singleton<LoginHelper>
{
    public bool isThirdPartyChannel;

    public void Initial()
    {
        isThirdPartyChannel = BuildSettings.instance.IsThirdPartySignOn;
    }
}
