/// <summary>
/// "StatusWin" 弹窗的第 3 页(账号): 绑定邮箱/手机, 设置安全码; 页上的按钮连到这些方法
/// </summary>
public class BindAccountTab : TabSubviewBase
{
	public void BindEmail()
	{
		BindAccountWin.Init(BindAccountWin.AccountType.Email);
	}

	public void BindPhone()
	{
		BindAccountWin.Init(BindAccountWin.AccountType.Phone);
	}

	public void SetSafetyCode()
	{
		BindAccountWin.InitSafetyCode(string.IsNullOrEmpty(Singleton<AccountData>.Instance.phone) ? BindAccountWin.AccountType.SafetyCodeEmail : BindAccountWin.AccountType.SafetyCodePhone);
	}
}
