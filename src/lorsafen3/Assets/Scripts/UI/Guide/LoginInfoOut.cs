/// <summary>
/// 登录界面的输出信息
/// </summary>
public class LoginInfoOut
{
    public bool isGuest;
}
