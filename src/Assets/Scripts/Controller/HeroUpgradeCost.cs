public class HeroUpgradeCost
{
    public int lv;
    public int gold;
    public int crystal;
}
