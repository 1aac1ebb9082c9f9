/*
 * Builds the boss-only shuriken cast, whose size and trail are chosen from the evolve tier. It
 * uses one attack with two steps. The first flies at the nearest enemy hero and damages enemies in
 * a circle as it goes, with a trail whose duration matches the flight time. The second fires at
 * once on that hero to apply silence for a level-based time, then unlocks the camera and removes
 * the trail.
 */
using UnityEngine;

/// <summary>
/// Skill 1003 - shuriken.
/// Throws a shuriken, sized by the evolve level, at the closest enemy hero and silences it.
/// </summary>
public class Skill1003
{
    /// <summary>
    /// Skill init
    /// </summary>
    public static void InitAttack(Troop hero)
    {
        //Cast skill anim state
        float animTime = 0.6f;
        AnimState prepare = StateBase.Obtain(typeof(AnimState)) as AnimState;
        if (prepare == null)
            prepare = new AnimState();
        prepare.Init(hero, new string[] { "idle", "skill_ready", "skill" });
        prepare.SetTime(animTime, -1f, 1.5f);
        if (hero.SwitchState(prepare))
        {
            float delayTime = 2f;
            // Heroes that are not bosses return after entering the cast state, so they get only
            // the animation.
            if (hero.isBoss == false)
                return;

            ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);
            // Rounds the level tier up: if the evolve constant were 5, skill level 7 gives
            // ceil(1.4) = 2, which means scale 1.6 and the middle trail.
            int evolveLv = Mathf.CeilToInt((float)hero.skillLv / (float)GlobalConfig.SKILL_EVOLVE_LEVEL_NEED);

            Attack atkEntity = Attack._initAttack("", hero, null, 0, delayTime, Troop.DamageType.Normal, null, true);
            atkEntity.needHurtEffect = true;
            atkEntity.faceDirection = hero.faceDirection;
            if (evolveLv == 1)
            {
                atkEntity.scale = 1.2f;
            }
            else if(evolveLv == 2)
            {
                atkEntity.scale = 1.6f;
            }
            else
            {
                atkEntity.scale = 2f;
            }
            // Nudges the spawn point forward by 20% of the scale, for example by 0.24 at scale
            // 1.2, and must come after the scale is chosen.
            atkEntity.x = atkEntity._x + atkEntity.scale * 0.2f;
            atkEntity.SetPosition();
            atkEntity.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, hero.skillLv));

            string effName = "shuriken";

            Troop target = HeroActiveSkillHelper.FindClosedEnemyHero(hero);
            if(target == null)
                return;

            Vector2 pos = new Vector2(target._x - hero._x, target._y - hero._y);
            DamageChecker.TargetType type = hero.isLeft ? DamageChecker.TargetType.TeamRight : DamageChecker.TargetType.TeamLeft;

            atkEntity.SetCameraFocus(true, 0.5f, 0.06f);

            AttackStep dart = AttackStep.Obtain(effName, "VFX");
            // The straight-line flight time is distance over speed, and the trail effect plays for
            // that long.
            float time = pos.magnitude / info.speed;
            dart.path = AttackPath.Obtain(AttackPath.Type.Line, target, pos, info.speed, AttackPath.EndCondition.TargetExtend);
            dart.checker = DamageChecker.Obtain(type, null, atkEntity.damage, false, DamageChecker.Type.Circle, GlobalConfig.FloatList(info.area));
            dart.onStartStep = (atkEntity1) =>
            {
                GameCamera.instance.SkillSetPPM((int)hero.playerID, 200f);

                ShurikenTrail effPrefab = null;
                if (evolveLv == 1)
                {
                    effPrefab = GameObjectPool.Instantiate<ShurikenTrail>("Particles/arcaneMissileBase_small", atkEntity1.transform);
                }else if (evolveLv == 2)
                {
                    effPrefab = GameObjectPool.Instantiate<ShurikenTrail>("Particles/arcaneMissileBase_middle", atkEntity1.transform);
                }
                else if (evolveLv == 3)
                {
                    effPrefab = GameObjectPool.Instantiate<ShurikenTrail>("Particles/arcaneMissileBase_big", atkEntity1.transform);
                }

                // Tiers 1 to 3 have a trail prefab; the evolve level is captured from the outer
                // method, so it matches the scale chosen above.
                effPrefab.Play(atkEntity1, time);

                SoundManager.PlaySFX("Sounds/sfx/skill_1003_effect_1");
            };
            atkEntity.attackStep.Add(dart);

            AttackStep step = AttackStep.Obtain("", "VFX");
            step.path = AttackPath.Obtain(AttackPath.Type.Line, null, pos, 0f, AttackPath.EndCondition.Immediately);
            step.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, target, 0, true, DamageChecker.Type.Circle, GlobalConfig.FloatList(info.area));
            step.checker.InitialTime(false, -1, true);
            step.handler = HeroActiveSkillHelper.SkillSilence;
            // The silence value comes from the same skill-level index (skillLv - 1) in the evolve
            // table.
            step.handlerParam = (float)info.evo_real_param[hero.skillLv - 1];
            step.onFinishStep = (atkEntity1) =>
            {
                GameCamera.instance.SkillUnlockCamera((int)hero.playerID);

                // The trail was spawned under the attack's transform, so it is looked up among the
                // children and destroyed when the silence step ends.
                ShurikenTrail trail = atkEntity1.GetComponentInChildren<ShurikenTrail> ();
                if (trail != null)
                {
                    UnityEngine.Object.Destroy(trail.gameObject) ;
                }
            };
            atkEntity.attackStep.Add(step);
        }
    }
}
