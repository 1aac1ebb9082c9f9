// 兵种的 antiType
public static class AnitType
{
    public const int range = 1;
    public const int melee = 2;
    public const int meleeTheat = 3;
    public const int rangeTheat = 4;
}
