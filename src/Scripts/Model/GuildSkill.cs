[System.Serializable]
public class GuildSkill
{
    public enum SkillID
    {
        OpenChest = 1,
    }

    public int id;
    public int lv;
    public float value;     //当前等级的效果值
}
