public class VIPConfig
{
    public int id;
    public int charge;
    public string type;
    public string value;
}
