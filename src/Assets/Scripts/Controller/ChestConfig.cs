public class ChestConfig
{
    public int id;
    public string name;
    public float time; // 开启时间(小时)
}
