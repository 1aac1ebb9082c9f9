/*
 * Shows the rise_bonus reward of the given arena level's config through the attached reward
 * component.
 */
using UnityEngine;

public class BonusViewInCell : MonoBehaviour
{
    public RewardCom reward;

    public void Initial(int arenaLv)
    {
        ArenaConfig ac = Grid.GetArenaConfig(arenaLv);
        reward.SetReward(ac.rise_bonus);
    }
}
