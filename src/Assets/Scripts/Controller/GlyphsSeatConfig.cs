public class GlyphsSeatConfig
{
    public int id;
    public string price;
}
