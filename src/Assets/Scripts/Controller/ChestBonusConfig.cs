public class ChestBonusConfig
{
    public string name;
    public int type;
    public float pct;
    public string prob; // 各级宝箱的掉落概率 "p1|p2|..."

    public float GetProbByLv(int lv)
    {
        return float.Parse(prob.Split('|')[lv - 1], System.Globalization.CultureInfo.InvariantCulture);
    }
}
