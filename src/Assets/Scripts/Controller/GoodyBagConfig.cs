public class GoodyBagConfig
{
    public int id;
    public int active;
    public string bonus;
    public int price; // 水晶
}
