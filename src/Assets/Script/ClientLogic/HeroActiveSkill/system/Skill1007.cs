using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skill 1007 - tornado.
/// A row of tornadoes (count from the evolve level) sweeps forward, hurting the enemies it passes every interval.
/// </summary>
public class Skill1007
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

        const float SPACE = 0.4f;
        ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);
        int count = (int)info.evo_real_param[hero.skillLv - 1];
        Vector2 xDir = hero.isLeft ? Vector2.right : Vector2.left;
        DamageChecker.TargetType type = hero.isLeft ? DamageChecker.TargetType.TeamRight : DamageChecker.TargetType.TeamLeft;

        Attack atk = Attack._initAttack("", hero, null, 0, 1.2f, Troop.DamageType.Normal, null, true);
        atk.needHurtEffect = true;
        atk.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, hero.skillLv));
        atk.x = hero._x + xDir.x * 0.3f;
        atk.z = 0;
        atk.SetCameraFocus(true, 0.5f, 0.06f);

        List<TornadoObj> tornadoes = new List<TornadoObj>();
        AttackStep step = AttackStep.Obtain("", "VFX");
        step.path = AttackPath.Obtain(AttackPath.Type.Line, null, xDir, info.speed, AttackPath.EndCondition.Distance, GlobalConfig.FloatList(info.range));
        step.checker = DamageChecker.Obtain(type, null, atk.damage, false, DamageChecker.Type.Rectangle, GlobalConfig.FloatList(info.area, info.area + SPACE * (count - 1)));
        step.checker.InitialTime(true, info.paramDic.GetValue("interval", 0.5f));
        step.onStartStep = (atkEntity) =>
        {
            for (int i = 0; i < count; i++)
            {
                TornadoObj t = TornadoObj.Create(atkEntity);
                t.transform.localPosition = new Vector3(0, (i - (count - 1) * 0.5f) * SPACE, 0);
                tornadoes.Add(t);
            }
            SoundManager.PlaySFX("Sounds/sfx/skill_1007_effect_1");
        };
        step.onFinishStep = (atkEntity) =>
        {
            GameCamera.instance.SkillUnlockCamera((int)hero.playerID);
        };
        atk.attackStep.Add(step);
        atk.SetEndHandler(HeroActiveSkillHelper.SkillTornadoHide, tornadoes);
    }
}
