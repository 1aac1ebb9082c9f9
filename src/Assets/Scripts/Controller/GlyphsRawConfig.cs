public class GlyphsRawConfig
{
    public int id;
    public int troop;
    public int compose;
    public string value; // 各级数值 "v1|v2|..."
}
