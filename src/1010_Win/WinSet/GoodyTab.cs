/// <summary>
/// 商城的锦囊标签页: 商城关闭时释放格子
/// </summary>
public class GoodyTab : TabSubviewBase
{
	public void OnRelease()
	{
		OnHide();
	}
}
