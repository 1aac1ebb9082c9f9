/*
 * Builds the boss-only shadow strike out of a chain of attack steps for a lead attack and extra
 * shadow attacks. The lead attack hides the hero, flies at the nearest enemy hero and damages
 * enemies along the way. It then strikes that hero for two seconds and flies back to the caster.
 * Each shadow starts from an offset, fades in, flies to its own point near the target, plays the
 * skill animation and fades out. Every attack carries a GhostShadow trail that the lead's steps
 * pause and resume and the shadows' steps remove. Camera focus and unlock are tied to the lead's
 * first and strike steps.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skill 1002 - shadow strike.
/// The hero flies to the closest enemy hero together with shadow copies (count from the evolve level),
/// strikes it with bonus damage from its missing HP, then flies back.
/// </summary>
public class Skill1002
{
    /// <summary>
    /// Skill init
    /// </summary>
    public static void InitAttack(Troop hero)
    {
        //Cast skill anim state
        float animTime = 0.6f;
        // Reuses a pooled AnimState when one is available and only allocates a new one when the
        // pool returns nothing.
        AnimState prepare = StateBase.Obtain(typeof(AnimState)) as AnimState;
        if (prepare == null)
            prepare = new AnimState();
        prepare.Init(hero, new string[] { "idle", "skill_ready" });
        prepare.SetTime(animTime, -1f);
        // Nothing is built unless the hero accepts the cast state; after that, non-boss heroes
        // stop here, so only bosses spawn the attacks.
        if (hero.SwitchState(prepare))
        {
            float delayTime = 1.5f;
            string resName = hero.anim.Library.name;
            if(hero.isBoss == false)
               return;

            ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);
            // The evolve table is indexed by skillLv - 1, so skill level 1 reads entry 0; the
            // value is the total attack count, lead included.
            int evolveLv = (int)info.evo_real_param[hero.skillLv - 1];
            float carverTimesFactor2 = info.paramDic.GetValue("factor", 0f);

            Attack head = Attack._initAttack("", hero, null, 0, delayTime, Troop.DamageType.Normal, null, true);
            head.needHurtEffect = true;
            head.z = 0.001f;
            head.scale = 1f;
            head.faceDirection = hero.faceDirection;
            // Lead damage is the level-scaled skill damage times the "factor" parameter, floored;
            // every shadow copies this value, and the path checkers use it too.
            head.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, hero.skillLv) * carverTimesFactor2);

            // The lead Attack already exists when no enemy hero is found, but it gets no steps in
            // that case.
            Troop target = HeroActiveSkillHelper.FindClosedEnemyHero(hero);
            if (target == null)
                return;
            DamageChecker.TargetType type = hero.isLeft ? DamageChecker.TargetType.TeamRight : DamageChecker.TargetType.TeamLeft;
            string teamName = hero.isLeft ? "red" : "blue";
            List<AnimObj> effs = new List<AnimObj>();

            // The lead's effect starts inactive; the enter and leave handlers get it as
            // handlerParam to hide and show the hero.
            AnimObj headEff = AnimObj.Init("Shadow", teamName, head, Vector3.zero, 0f);
            headEff.gameObject.SetActive(false);
            effs.Add(headEff);

            List<Attack> atkEntitys = new List<Attack>();
            atkEntitys.Add(head);

            // Starts at 1 because the lead fills slot 0; with evolveLv 3 this adds two shadows,
            // and evolveLv 1 or less adds none.
            for (int i = 1; i < evolveLv; i++)
            {
                Attack atkEntity = Attack._initAttack("", hero, null, 0, delayTime, Troop.DamageType.Normal, null, true);
                atkEntity.needHurtEffect = true;
                atkEntity.z = 0.001f;
                atkEntity.scale = 1f;
                atkEntity.faceDirection = hero.faceDirection;
                atkEntity.damage = head.damage;

                AnimObj eff = AnimObj.Init("Shadow", teamName, atkEntity, Vector3.zero, 0f);
                eff.gameObject.SetActive(false);
                effs.Add(eff);

                atkEntitys.Add(atkEntity);
            }

            for (int i = 0; i < evolveLv; i++)
            {
                // The trail's handler is attached to onDestroyAttack, so the trail is cleaned up
                // with its attack even if a step never finishes.
                GhostShadow ghostShadow = atkEntitys[i].gameObject.AddComponent<GhostShadow>();
                ghostShadow.Init(atkEntitys[i], resName, "fly", 0.09f, 0.6f);
                atkEntitys[i].onDestroyAttack += ghostShadow.OnAttackDestory;
            }

            AttackStep enter = AttackStep.Obtain("", "VFX");
            enter.path = AttackPath.Obtain(AttackPath.Type.Line, null, Vector2.down, 0f, AttackPath.EndCondition.Immediately);
            enter.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, hero, 0, true, DamageChecker.Type.Circle, GlobalConfig.FloatList(info.area));
            enter.checker.InitialTime(false, -1f, true);
            enter.handler = HeroActiveSkillHelper.SkillHideIn;
            enter.handlerParam = headEff;
            enter.onStartStep = (atkEntity) =>
            {
                GameObject go = GameObjectPool.Instantiate("Particles/hitEffect1Base", DFE.instance.transform, hero.transform.position);
                head.SetCameraFocus(true, 0.2f, 0.06f);
            };
            head.attackStep.Add(enter);

            float offX = 0;
            // Stops the lead 0.3 short on the caster's side of the target: -0.3 when the target is
            // to the right, +0.3 when it is to the left.
            float offY = target._x > hero._x ? -0.3f : 0.3f;
            Vector2 pos = new Vector2(target._x + offY - hero._x, target._y - hero._y);

            for (int i = 1; i < atkEntitys.Count; i++)
            {
                Attack atk = atkEntitys[i];

                // Shadows pair up around the lead: odd i goes one way and is scaled up, even i
                // goes the other way and is scaled down. For a left-side hero, i=1 gives s=1 and
                // offDir1=offDir2=-1.1, so x moves -0.165 and y moves -0.22. i=2 gives offDir1=0.9
                // and offDir2=-0.9, so x moves -0.135 and y moves +0.18.
                int s = Mathf.CeilToInt ( (float)i / 2.0f );
                float offDir1 = (i % 2 == 0) ? 1f : -1f;
                float offDir2 = hero.isLeft ? -1f : 1f;
                if (offDir1 < 0)
                {
                    offDir1 = offDir1 * (1 + 0.1f * s);
                    offDir2 = offDir2 * (1 + 0.1f * s);
                }
                else
                {
                    offDir1 = offDir1 * (1 - 0.1f * s);
                    offDir2 = offDir2 * (1 - 0.1f * s);
                }

                atk.x = atk._x + offDir2* 0.15f * s;
                atk.y = atk._y + offDir1* 0.2f * s;

                // The first two shadows stop slightly behind and beside the target, and later ones
                // stop beyond it; these offsets also feed the TargetExtend end condition below.
                float targetOffX = (i< 3) ? offDir2 * -0.2f: offDir2 * 0.1f;
                float targetOffY = (i < 3) ? offDir1 * 0.1f : offDir1 * 0.2f;

                // Keeps the largest positive vertical spread, which widens the lead's return
                // checkers so the shadow formation's height is covered.
                offX = Mathf.Max ( offDir1 * 0.2f * s, offX) ;
                Vector2 pos1 = new Vector2(target._x + targetOffX - atk._x, target._y + targetOffY - atk._y);
                
                AttackStep enter1 = AttackStep.Obtain("", "VFX");
                enter1.path = AttackPath.Obtain(AttackPath.Type.Line, null, Vector2.down, 0f, AttackPath.EndCondition.Immediately);
                enter1.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, hero, 0, true, DamageChecker.Type.Rectangle, GlobalConfig.FloatList(20,10));
                enter1.checker.InitialTime(false, -1f, true);
                enter1.handler = HeroActiveSkillHelper.SkillAnimOn;
                enter1.handlerParam = effs[i];
                atk.attackStep.Add(enter1);

                AttackStep fly = AttackStep.Obtain("fly", resName);
                fly.path = AttackPath.Obtain(AttackPath.Type.Line, target, pos1, info.speed, AttackPath.EndCondition.TargetExtend,GlobalConfig.FloatList (targetOffX, targetOffY));
                fly.onFinishStep = (atkEntity) =>
                {
                    GhostShadow ghostShadow = atkEntity.GetComponent<GhostShadow>();
                    ghostShadow.Remove();
                };
                atk.attackStep.Add(fly);

                // Shadows 1 and 2 play their skill move back along their flight vector, and later
                // shadows keep going forward.
                Vector2 dir = i < 3 ? -pos1 : pos1;

                AttackStep skill = AttackStep.Obtain("skill", resName);
                skill.path = AttackPath.Obtain(AttackPath.Type.Line, null, dir, 0, AttackPath.EndCondition.Time, GlobalConfig.FloatList(2.88f));
                skill.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, hero, 0, true, DamageChecker.Type.Rectangle, GlobalConfig.FloatList(20, 10));
                skill.checker.InitialTime(false, -1f, true);
                skill.handler = HeroActiveSkillHelper.SkillAnimOff;
                skill.handlerParam = effs[i];
                atk.attackStep.Add(skill);
            }

            AttackStep fly1 = AttackStep.Obtain("fly", resName);
            fly1.path = AttackPath.Obtain(AttackPath.Type.Line, target, pos, info.speed, AttackPath.EndCondition.TargetExtend,GlobalConfig.FloatList(offY));
            // The approach flight damages enemy-team units inside a rectangle whose height grows
            // with skill level.
            fly1.checker = DamageChecker.Obtain(type, null, head.damage, false, DamageChecker.Type.Rectangle, GlobalConfig.FloatList(info.area, info.areaByLevel(hero.skillLv)));
            fly1.onStartStep = (atkEntity) =>
            {
                SoundManager.PlaySFX("Sounds/sfx/skill_1002_trigger_1");
            };
            fly1.onFinishStep = (atkEntity) =>
            {
                GhostShadow ghostShadow = atkEntity.GetComponent<GhostShadow>();
                // Pauses the trail while the hero stands still striking; the strike step's finish
                // resumes it.
                ghostShadow.Pause();
            };
            head.attackStep.Add(fly1);

            AttackStep skill1 = AttackStep.Obtain("skill", resName);
            skill1.path = AttackPath.Obtain(AttackPath.Type.Line, null, pos, 0, AttackPath.EndCondition.Time, GlobalConfig.FloatList(2.88f));

            // The strike ignores the factor. Its damage is the base level damage plus 30% of the
            // target's maxHp minus baseHp, rounded up. For example, maxHp 1000 and baseHp 600 add
            // ceil(120) = 120.
            int atkDamage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, hero.skillLv));
            float armorMissingHP = target.maxHp - target.baseHp;
            atkDamage = atkDamage + Mathf.CeilToInt((float)armorMissingHP * 0.3f);
            skill1.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, target, atkDamage, true, DamageChecker.Type.Rectangle, GlobalConfig.FloatList(20, 10));
            skill1.checker.InitialTime(false, -1f, true);
            skill1.handler = HeroActiveSkillHelper.SkillCameraFollowOff;
            skill1.handlerParam = head;
            skill1.onFinishStep = (atkEntity) =>
            {
                GhostShadow ghostShadow = atkEntity.GetComponent<GhostShadow>();
                ghostShadow.Resume();
                // Ends the camera lock that the enter step's SetCameraFocus started.
                GameCamera.instance.SkillUnlockCamera((int)hero.playerID);
            };
            head.attackStep.Add(skill1);

            AttackStep fly2 = AttackStep.Obtain("fly", resName);
            // After the strike the lead keeps moving 4 units along the same vector, still damaging
            // enemies it passes.
            fly2.path = AttackPath.Obtain(AttackPath.Type.Line, null, pos, info.speed, AttackPath.EndCondition.Distance, GlobalConfig.FloatList(4));
            fly2.checker = DamageChecker.Obtain(type, null, head.damage, false, DamageChecker.Type.Rectangle, GlobalConfig.FloatList(info.area, info.area + offX));
            head.attackStep.Add(fly2);

            // The return flight enters from 4 units behind the caster, opposite the attack
            // direction, and homes in on the hero.
            Vector2 dir2 = pos.normalized * -4f;
            AttackStep fly3 = AttackStep.Obtain("fly", resName);
            fly3.path = AttackPath.Obtain(AttackPath.Type.Line, hero, pos, info.speed, AttackPath.EndCondition.Target);
            fly3.path.SetEnterPos(hero._x + dir2.x, hero._y + dir2.y, 0.001f);
            fly3.checker = DamageChecker.Obtain(type, null, head.damage, false, DamageChecker.Type.Rectangle, GlobalConfig.FloatList(info.area, info.area + offX));
            head.attackStep.Add(fly3);

            // The final instant step calls SkillHideOut with the lead effect, undoing the hide
            // from the first step.
            AttackStep leave = AttackStep.Obtain("", "VFX");
            leave.path = AttackPath.Obtain(AttackPath.Type.Line, null, pos, 0, AttackPath.EndCondition.Immediately);
            leave.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, hero, 0, true, DamageChecker.Type.Circle, GlobalConfig.FloatList(info.area));
            leave.checker.InitialTime(false, -1f, true);
            leave.handler = HeroActiveSkillHelper.SkillHideOut;
            leave.handlerParam = headEff;
            head.attackStep.Add(leave);
        }
    }
}
