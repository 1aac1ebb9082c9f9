public class ChargeConfig
{
    public int id;
    public string name;
    public string title;
    public float price;
    public int charge;
    public string icon;
    public string desc;
    public int extra;
    public int shopped;
    public string device;
}
