using UnityEngine;

/// <summary>
/// Skill 1012 - frost nova.
/// A ring of frost spreads from the hero, hurting the enemies it reaches and slowing their movement
/// (slow from the "mov_spd_slow" parameter, for the evolve level's seconds).
/// </summary>
public class Skill1012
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
        float spreadTime = info.area / info.speed;
        DamageChecker.TargetType type = hero.isLeft ? DamageChecker.TargetType.TeamRight : DamageChecker.TargetType.TeamLeft;

        Attack atk = Attack._initAttack("", hero, null, 0, 0.8f, Troop.DamageType.Normal, null, true);
        atk.needHurtEffect = true;
        atk.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, hero.skillLv));

        AttackStep step = AttackStep.Obtain("", "VFX");
        step.path = AttackPath.Obtain(AttackPath.Type.Line, null, Vector2.zero, 0, AttackPath.EndCondition.Time, GlobalConfig.FloatList(spreadTime));
        step.checker = DamageChecker.Obtain(type, null, atk.damage, false, DamageChecker.Type.OriginCircle, GlobalConfig.FloatList(0f, info.speed, hero._x, hero._y));
        step.handler = HeroActiveSkillHelper.SlowdownMoveSpeed;
        step.handlerParam = (float)info.evo_real_param[hero.skillLv - 1];
        step.onStartStep = (atkEntity) =>
        {
            HeroActiveSkillHelper._slowPct = 1f - info.paramDic.GetValue("mov_spd_slow", 0.5f);
            SlowdownAura aura = GameObjectPool.Instantiate<SlowdownAura>("Particles/manaExplodeBase", DFE.instance.transform, hero.transform.position);
            aura.SetScale(info.area);
            aura.Play();
            SoundManager.PlaySFX("Sounds/sfx/skill_1012_effect_1");
        };
        step.onFinishStep = (atkEntity) =>
        {
            GameCamera.instance.SkillUnlockCamera((int)hero.playerID);
        };
        atk.attackStep.Add(step);
    }
}
