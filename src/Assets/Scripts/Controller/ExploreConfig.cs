public class ExploreConfig
{
    public int id;
    public int num;
    public CurrencyData currency;

    public ExploreConfig(ExploreConfigRaw raw)
    {
        id = raw.id;
        num = raw.num;
        currency = raw.currency;
    }
}
