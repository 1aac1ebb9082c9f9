using System.Collections.Generic;

// 客户端写死的全局常量
public static class GlobalConfig
{
    public const int HERO_LEVEL_MAX = 10;
    public const int SKILL_EVOLVE_LEVEL_NEED = 6;
    public const int SKILL_LEVEL_MAX = 18;          // 3 次进化 x SKILL_EVOLVE_LEVEL_NEED
    public const int EQUIPMENT_LEVEL_MAX = 5;       // MyUtils.quality_colors 的品质数
    public const int DEFAULT_HERO_ID = 1001;
    public const int TROOP_SELECTED_NUM = 6;        // 出战兵种 2 列 x 3
    public static readonly int[] DEFAULT_TROOP_SELECTED = { 1, 2, 3, 4, 5, 6 };
    public const int UNITS_MAX_NUMBER = 100;
    public const int ROOM_PLAYER_MAX = 4;           // 2v2
    public const int MAX_RECONNECT = 3;
    public const int CLAN_NAME_LEN_LIMIT = 16;      // 同公会改名的字数
    public const float INVITE_COOLDOWN = 10f;
    public const float INVITE_TEAM_COOLDOWN = 10f;
    public const float ADD_FRIEND_COOLDOWN = 10f;
    public const float SEND_ROOM_NUM_COOLDOWN = 10f;

    // 传给技能事件的参数表, 用前 Clear
    public static List<object> objParams = new List<object>();

    public static List<float> FloatList(params float[] values)
    {
        return new List<float>(values);
    }

    public static FloatVector Vector(float value)
    {
        FloatVector v = FloatVector.Obtain();
        v.value = value;
        return v;
    }
}
