using System.Collections.Generic;

//赛季竞技场晋级奖励: 服务器记录已领取的竞技场ID
public class ArenaBonusModel
{
    public class ArenaBonusState
    {
        public bool hasRewarded;
    }

    Dictionary<int, int> rewarded = new Dictionary<int, int>();

    public void Parse(object data)
    {
        rewarded = DataParser.ToObject<Dictionary<int, int>>(data) ?? new Dictionary<int, int>();
    }

    public ArenaBonusState GetArenaBonusState(int arenaID)
    {
        ArenaBonusState state = new ArenaBonusState();
        int value;
        state.hasRewarded = rewarded.TryGetValue(arenaID, out value) && value > 0;
        return state;
    }

    //已到达但还没领取晋级奖励的最低竞技场, 没有则返回-1
    public int GetRewardableArenaID()
    {
        int reached = Grid.GetArenaByScore(Singleton<PlayerData>.Instance.score).id;
        for (int id = 2; id <= reached; id++)
        {
            if (!GetArenaBonusState(id).hasRewarded)
            {
                return id;
            }
        }
        return -1;
    }
}
