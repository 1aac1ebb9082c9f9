public class BlackMarketConfig
{
    public int id;
}
