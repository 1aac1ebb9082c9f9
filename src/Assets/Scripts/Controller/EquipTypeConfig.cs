public class EquipTypeConfig
{
    public int id;
    public int limit;
}
