public class HeroSkinProperty
{
    public int id;
    public int hero_id;
    public int skin_id;
    public string wss;
}
