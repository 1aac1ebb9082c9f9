public class GlyphsPageConfig
{
    public string price;
}
