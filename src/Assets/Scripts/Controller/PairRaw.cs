public class PairRaw
{
    public string id;
    public string value;
}
