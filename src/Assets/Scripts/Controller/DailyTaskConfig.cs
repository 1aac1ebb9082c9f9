public class DailyTaskConfig
{
    public string id;
    public string type;
    public string condition;
    public string icon;
    public string desc;
    public string bonus;
    public bool isMember;
    public bool isMemberEx;
    public bool isMemberFirst;
    public bool isMemberYear;
    public bool isHelpNew;

    // 过了新手期才能帮助新手
    public bool canHelpNew
    {
        get
        {
            return Singleton<PlayerData>.Instance.battleNum >= (int)Grid.GetGameConfig("newhand_battle_range");
        }
    }
}
