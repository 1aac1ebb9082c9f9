/*
 * Starts the time-slow skill. It puts the hero into its skill animation and, only if that state
 * switch succeeds, builds a zero-damage attack. Its single step travels in a line toward the enemy
 * side and applies SkillSlowdown, with the hero's skill level, to enemies the circle checker
 * reaches. On step start it zooms the camera and spawns one aura per evolve stage; on finish it
 * unlocks the camera.
 */
using UnityEngine;

/// <summary>
/// 时缓:幽忆调
/// </summary>
public class Skill1001
{
    public static void InitAttack(Troop hero)
    {
        var animTime = 0.6f;
        //播放完整动画
        var state = (AnimState)StateBase.Obtain(typeof(AnimState));
        if (state == null) state = new AnimState();
        state.Init(hero, "skill", animTime + 0.1f);
        // If the switch is refused, nothing is created, but DoActiveSkill still locks the camera.
        if (!hero.SwitchState(state)) return;

        //初始化
        var attackRadius = 1.4f;//半径
        var skillInfo = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);
        var atk = Attack._initAttack(string.Empty, hero, null, 0f, attackRadius, Troop.DamageType.Normal);
        atk.needHurtEffect = true;
        atk.SetCameraFocus(true, 0.5f, 0.06f);
        atk.damage = 0f;
        atk.z = hero.z;
        // E.g. with SKILL_EVOLVE_LEVEL_NEED of 5, skill level 7 gives 2, which adds one extra
        // aura.
        var evolveLv = Mathf.CeilToInt((float)hero.skillLv / (float)GlobalConfig.SKILL_EVOLVE_LEVEL_NEED);

        //效果执行
        var targetType = hero.isLeft ? DamageChecker.TargetType.TeamB : DamageChecker.TargetType.TeamA;
        var dir = hero.isLeft ? Vector2.right : Vector2.left;

        var bulletTotalTime = 3f;//子弹持续时间
        var atkStep = AttackStep.Obtain(string.Empty, "VFX");
        // Speed is area / 3, so the line covers the area in the 3 s step. The checker gets the
        // same rate and the hero's start position.
        atkStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, dir , 
            (float)skillInfo.area /  bulletTotalTime, AttackPath.EndCondition.Time, 
            GlobalConfig.FloatList(bulletTotalTime));
        atkStep.checker = DamageChecker.Obtain(targetType, null, atk.damage, false, DamageChecker.Type.OriginCircle, 
            GlobalConfig.FloatList(0f, (float)skillInfo.area / bulletTotalTime, hero._x, hero._y));
        atkStep.checker.InitialTime(true);
        atkStep.handler = HeroActiveSkillHelper.SkillSlowdown;
        atkStep.handlerParam = (int)hero.skillLv;

        atkStep.onStartStep = atkEntity => {
            GameCamera.instance.SkillSetPPM((int)hero.playerID, 200f);
            //生成一个撞击效果
            var aura = GameObjectPool.Instantiate<SlowdownAura>("Particles/manaExplodeBase", DFE.instance.transform, hero.transform.position);
            aura.SetScale((float)skillInfo.area);
            aura.Play();

            // Extra auras start with delays of 0.8 s, 1.6 s and so on.
            for (int i = 1; i < evolveLv; i++)
            {
                //累加
                aura = GameObjectPool.Instantiate<SlowdownAura>("Particles/manaExplodeBase", DFE.instance.transform, hero.transform.position);
                aura.SetScale((float)skillInfo.area);
                aura.Play(0.8f * i);
            }
        };
        atkStep.onFinishStep = atkEntity =>
        {
            GameCamera.instance.SkillUnlockCamera((int)hero.playerID);
        };

        GameObjectPool.Instantiate("Particles/manaRitual", DFE.instance.transform, hero.transform.position);

        atk.attackStep.Add(atkStep);
    }
}
