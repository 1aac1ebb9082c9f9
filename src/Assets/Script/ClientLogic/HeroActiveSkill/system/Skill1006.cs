using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skill 1006 - falling stone.
/// Meteors (count from the evolve level) fall on random enemy troops in range, or on the ground ahead when there are none.
/// Online, the room master picks the targets and syncs them; the others replay them in HeroActiveSkillHelper.SyncSkillEntity.
/// </summary>
public class Skill1006
{
    public static void InitAttack(Troop hero)
    {
        AnimState prepare = StateBase.Obtain(typeof(AnimState)) as AnimState;
        if (prepare == null)
            prepare = new AnimState();
        prepare.Init(hero, new string[] { "idle", "skill" });
        prepare.SetTime(0.6f, -1f);
        if (!hero.SwitchState(prepare) || (RoomData.isOnlineGame && !RoomData.isRoomMaster))
            return;

        ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);
        int count = (int)info.evo_real_param[hero.skillLv - 1];
        int damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, hero.skillLv));
        float dir = hero.isLeft ? 1f : -1f;

        List<int> targets = new List<int>();
        List<float> points = new List<float>();
        for (int i = 0; i < count; i++)
        {
            Troop t = HeroActiveSkillHelper.FindRandomEnemyTroopInRange(!hero.isLeft, new Vector2(hero._x, hero._y), info.range);
            if (t != null && !targets.Contains((int)t.netId))
            {
                targets.Add((int)t.netId);
                Attack.InitAttackMeteor(hero, t, damage);
            }
            else
            {
                float x = hero._x + dir * Random.Range(0.5f, (float)info.range);
                float y = hero._y + Random.Range(-0.5f, 0.5f);
                points.Add(x);
                points.Add(y);
                Attack.InitAttackMeteor(hero, x, y, damage);
            }
        }

        if (RoomData.isOnlineGame)
        {
            RoomClient.instance.SyncSkillEntity((int)hero.playerID, targets.ToArray(), points.ToArray());
        }
    }
}
