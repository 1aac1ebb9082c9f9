public class ArenaConfig
{
    public int id;
    public string name;
    public int score;
    public int income_max;
    public int chest_table_id;
    public int equipment_lv;
    public string chest_value; // 各级宝箱的基础值 "v1|v2|..."
    public string bonus;
    public string rise_bonus;

    public int GetValueByLv(int lv)
    {
        return int.Parse(chest_value.Split('|')[lv - 1]);
    }
}
