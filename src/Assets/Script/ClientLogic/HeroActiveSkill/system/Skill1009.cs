using UnityEngine;

/// <summary>
/// Skill 1009 - gate of babylon.
/// Gates (count from the evolve level) open behind the hero and keep shooting blades forward for a time.
/// </summary>
public class Skill1009
{
    public static void InitAttack(Troop hero)
    {
        AnimState prepare = StateBase.Obtain(typeof(AnimState)) as AnimState;
        if (prepare == null)
            prepare = new AnimState();
        prepare.Init(hero, new string[] { "idle", "skill" });
        prepare.SetTime(0.6f, -1f);
        if (!hero.SwitchState(prepare))
            return;

        ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);
        int count = (int)info.evo_real_param[hero.skillLv - 1];
        float damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, hero.skillLv));
        float keepTime = info.paramDic.GetValue("time", 3f);
        string wss = info.paramDic.GetValue("wss", "blade");
        float back = hero.isLeft ? -0.6f : 0.6f;

        for (int i = 0; i < count; i++)
        {
            Attack gate = Attack._initAttack("", hero, null, 0, 1f, Troop.DamageType.Normal, null, true);
            float y = hero._y + (i - (count - 1) * 0.5f) * 0.6f;
            AttackInRow inRow = new AttackInRow();
            inRow.Init(hero, wss, damage, info.speed, info.range, info.area, keepTime, new float[] { hero._x + back, y, 0.3f, 0.3f }, 0);
            inRow.SetCameraFocus(i == 0);

            AttackStep step = AttackStep.Obtain("", "VFX");
            step.path = AttackPath.Obtain(AttackPath.Type.Line, null, Vector2.zero, 0, AttackPath.EndCondition.Time, GlobalConfig.FloatList(keepTime));
            step.logic = inRow;
            if (i == 0)
            {
                step.onFinishStep = (atkEntity) =>
                {
                    GameCamera.instance.SkillUnlockCamera((int)hero.playerID);
                };
            }
            gate.attackStep.Add(step);
        }
    }
}
