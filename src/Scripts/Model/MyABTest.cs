using UnityEngine;

//AB测试分组: 每个测试一位字母, 按数据源(玩家ID)分组
public class MyABTest : Singleton<MyABTest>
{
    public enum TestID
    {
        BattleTutorial,
    }

    public string tag = string.Empty;

    public void Initial()
    {
        SetDataSrc(PlayerPrefs.GetInt("_last_login_player_id", 0));
    }

    public void SetDataSrc(int src)
    {
        char[] groups = new char[System.Enum.GetValues(typeof(TestID)).Length];
        for (int i = 0; i < groups.Length; i++)
        {
            groups[i] = ((src >> i) & 1) == 0 ? 'A' : 'B';
        }
        tag = new string(groups);
    }

    public bool IsGroupInTag(TestID id, string group)
    {
        int index = (int)id;
        return index < tag.Length && tag.Substring(index, 1) == group;
    }
}
