// 某一等级的纹章
public class GlyphsConfigExpand
{
    public int id;
    public int troop;
    public int lv;
    public int compose;
    public float value;

    public GlyphsConfigExpand(GlyphsConfig config, int index)
    {
        lv = index + 1;
        id = config.id * 100 + lv;
        troop = config.troop;
        compose = config.compose;
        value = config.values[index];
    }
}
