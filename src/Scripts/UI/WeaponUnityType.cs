// 兵种的 antiType, k 克制 k-1 (1 克制 4)
public static class WeaponUnityType
{
    public const int INVALID = 0;
    public const int ARCHER = 1;
    public const int TANK = 2;
    public const int ASSASSIN = 3;
    public const int INFANTRY = 4;
    public const int SKILL = 7;
}
