// 攻击的闪避判定
public enum DodgeState
{
	Hit,			//必中
	Dodge,			//必闪
	CanBeDodge,		//按闪避率判定
	CanNotBeDodge,	//不可闪避
}
