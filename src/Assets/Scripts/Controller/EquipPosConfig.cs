public class EquipPosConfig
{
    public string id;
    public string price; // 解锁价格 "c|100"
}
