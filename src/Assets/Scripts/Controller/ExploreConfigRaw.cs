public class ExploreConfigRaw
{
    public int id;
    public int num;
    public CurrencyData currency;
}
