// 兵种的克制类型(EnetityInfo.antiType)
public static class RangeAtkType
{
	public const int AoeInit = 1;
	public const int Aoe = 2;
	public const int Aoe_Anti = 3;
	public const int BondageInit = 4;
	public const int Bondage = 5;
	public const int Bondage_Anti = 6;
}
