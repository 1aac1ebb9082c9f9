/*
 * Casts the dragon breath: during a paused animation frame it flashes, then launches one dragon
 * head per evolve level, up to four with set layouts. Each head shares a start point ahead of and
 * above the hero. It follows a DragonFly path defined by a tower box, a time, its own aim point
 * and the skill range. Its circle checker hits enemies at a fixed interval. When a head starts, it
 * builds its head, fire and body effects, and the first head also adds the portal effect, zoom and
 * sound. A second instant step ends each head: it spawns a portal, detaches the body to fade out
 * and removes the fire.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skill 1005 - dragon breath.
/// Launches dragon heads that fly on a custom path and deal periodic area damage;
/// the number of heads grows with the evolve level.
/// </summary>
public class Skill1005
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
        prepare.Init(hero, new string[] { "idle", "skill", "skill_loop", "skill_out" });
        prepare.SetTime(animTime, -1f, 1.6f);
        prepare.SetAnimPauseAtFrame(1, 6, 0.5f, () =>
        {
            HeroActiveSkillHelper.CreateFlashVFX(hero, new []{ -0.04f, -0.0001f, 0.2f });
        });
        if (hero.SwitchState(prepare))
        {
            float delayTime = 2.1f;
            ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);
            // The entry for skillLv - 1 gives the number of dragon heads, the first one included.
            int evolveLv = (int)info.evo_real_param[hero.skillLv - 1];

            Attack atkEntity1 = Attack._initAttack("", hero, null, 0, delayTime, Troop.DamageType.Normal, null, true);
            atkEntity1.SetCameraFocus(true, 0.4f, 0.05f);
            atkEntity1.needHurtEffect = true;
            atkEntity1.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, hero.skillLv));
            atkEntity1.z = hero.z;

            // The first head sits 0.3 ahead of the hero in its facing direction and 0.3 above it,
            // and every extra head copies that spot.
            float dir = hero.isLeft ? 0.3f : -0.3f;

            atkEntity1.y = hero._y + 0.3f;
            atkEntity1.x = hero._x + dir;
            atkEntity1.SetPosition();

            List<Attack> atkEntities = new List<Attack>();
            atkEntities.Add(atkEntity1);

            Vector2 xDir = hero.isLeft ? Vector2.right : Vector2.left;
            DamageChecker.TargetType type = hero.isLeft ? DamageChecker.TargetType.TeamRight : DamageChecker.TargetType.TeamLeft;

            for (int i = 1; i < evolveLv; i++)
            {
                Attack atkEntity = Attack._initAttack("", hero, null, 0, delayTime, Troop.DamageType.Normal, null, true);
                atkEntity.needHurtEffect = true;
                atkEntity.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, hero.skillLv));
                atkEntity.z = hero.z;

                atkEntities.Add(atkEntity);

                atkEntity.y = atkEntity1._y;
                atkEntity.x = atkEntity1._x;

                atkEntity.SetPosition();
            }

            // These box edges are passed to the DragonFly path; the x range always lies on the
            // hero's facing side, from 0.5 to 2.5 units out.
            float towerX1 = hero.isLeft ? hero._x+0.5f : hero._x - 2.5f;
            float towerX2 = hero.isLeft ? hero._x+2.5f : hero._x - 0.5f;
            float towerY1 = hero.z + 0.5f;
            float towerY2 = hero.z + 1.5f;

            float time = info.paramDic.GetValue("time", 0f);
            Vector2[] poss = new Vector2[atkEntities.Count];
            // Aim points are set for one to four heads, spread above and below the first head's
            // line. For counts above four the array keeps default (0,0) entries.
            if (atkEntities.Count == 1)
            {
                poss[0] = new Vector2(xDir.x * 0.5f + atkEntity1._x, atkEntity1._y);
            }
            else if (atkEntities.Count == 2)
            {
                poss[0] = new Vector2(xDir.x * 1f + atkEntity1._x, atkEntity1._y + 0.5f);
                poss[1] = new Vector2(xDir.x * 1f + atkEntity1._x, atkEntity1._y - 0.5f);
            }
            else if (atkEntities.Count == 3)
            {
                poss[0] = new Vector2(xDir.x * 1.2f + atkEntity1._x, atkEntity1._y);
                poss[1] = new Vector2(xDir.x * 1f + atkEntity1._x, atkEntity1._y + 0.5f);
                poss[2] = new Vector2(xDir.x * 1f + atkEntity1._x, atkEntity1._y - 0.5f);
            }
            else if (atkEntities.Count == 4)
            {
                poss[0] = new Vector2(xDir.x * 1.1f + atkEntity1._x, atkEntity1._y - 0.15f);
                poss[1] = new Vector2(xDir.x * 1.1f + atkEntity1._x, atkEntity1._y + 0.15f);
                poss[2] = new Vector2(xDir.x * 1f + atkEntity1._x, atkEntity1._y + 0.5f);
                poss[3] = new Vector2(xDir.x * 1f + atkEntity1._x, atkEntity1._y - 0.5f);
            }

            // Because InitialTime is called with true and this interval, each head deals repeated
            // circle hits while it flies, unlike the single-shot checkers elsewhere.
            float interval = info.paramDic.GetValue("interval", 0f);
            for (int i = 0; i < atkEntities.Count; i++)
            {
                Attack atk = atkEntities[i];
                AttackStep step = AttackStep.Obtain("", "VFX");
                step.path = AttackPath.Obtain(AttackPath.Type.DragonFly, null, xDir, 2.4f, AttackPath.EndCondition.Custom, GlobalConfig.FloatList(towerX1,towerX2,towerY1,towerY2 , time, poss[i].x, poss[i].y, (float)info.range));
                // The random seed is built from the room's created value, the hero's netId and
                // troopId, and the head index. Since << binds looser than +, the whole sum is
                // shifted by i*i: no shift for i=0, then 1, 4 and 9 bits.
                int seed = Mathf.CeilToInt( (float)( (Singleton<RoomData>.Instance.created + (int)hero.netId*(int)hero.netId + (int)hero.netId) / ( (int) hero.netId + (int) hero.troopId + 1) * ((int) hero.troopId + 1) + 9 << (i*i) ));  
                step.path.ran = new RandomIns(seed);
                step.checker = DamageChecker.Obtain(type, null, atkEntity1.damage, true, DamageChecker.Type.Circle, GlobalConfig.FloatList(info.area));
                step.checker.InitialTime(true, interval, false);
                // These are declared inside the loop, so each head's start and end lambdas share
                // their own body and fire, not the last head's.
                GameObject body = null;
                GameObject fire = null;
                step.onStartStep = (atkEntity) =>
                {
                    Vector3 pos = !hero.isLeft ? hero.transform.position + new Vector3(-0.5f, 0.05f, 0) : hero.transform.position + new Vector3(0.5f, 0.05f, 0f);
                    // At start the head is moved to 0.5 in front of the hero's current transform
                    // and raised 0.27, so it launches from where the hero actually stands.
                    atkEntity.y = atkEntity._y + 0.27f;
                    atkEntity.x = pos.x;

                    if (atkEntity == atkEntity1)
                    {
                        GameObjectPool.Instantiate ("Particles/blackHoleBase", DFE.instance.transform, atkEntity.transform.position + Vector3.down * 0.2f) ;
                        GameCamera.instance.SkillSetPPM((int)hero.playerID, 200f);
                        SoundManager.PlaySFX("Sounds/sfx/skill_1005_effect_1");
                    }

                    float dragonHeight = -1.0f;
                    Vector3 offeet = new Vector3(0f,0f,- 0.2f);
                    AnimObj head = AnimObj.Init("VFX", "dragon_head_up", atkEntity, offeet, 0f);
                    head.transform.position = pos + offeet;
                    head.InitDragonBody("dragon_head_up", "dragon_head_up", 1, dragonHeight);
                    head.isOver = true;

                    fire = GameObjectPool.Instantiate("Particles/fireBreathBase", head.transform, new Vector3(0.14f, 0f, -0.009f));

                    body = GameObjectPool.Instantiate("Particles/dragon", head.transform, new Vector3(0, 0, 0.5f));
                    ParticleVector effPrefab = body.GetComponent<ParticleVector>();
                    if (effPrefab != null)
                    {
                        effPrefab.Play();
                    }

                    // Every head calls the camera unlock when it starts, so the zoom that the
                    // first head sets is released right away.
                    GameCamera.instance.SkillUnlockCamera((int)hero.playerID);
                };
                atk.attackStep.Add(step);

                AttackStep step2 = AttackStep.Obtain("", "VFX");
                step2.path = AttackPath.Obtain(AttackPath.Type.Line, null, xDir, 0, AttackPath.EndCondition.Immediately);
                step2.checker = DamageChecker.Obtain(type, null, 0, false, DamageChecker.Type.Rectangle, GlobalConfig.FloatList (2,1));
                step2.checker.InitialTime(false, -1f, true);
                step2.onStartStep = (atkEntity) =>
                {
                    // The portal is spawned at the position of this loop's attack, which is the
                    // same head this step belongs to.
                    GameObjectPool.Instantiate("Particles/blackHoleBase", DFE.instance.transform, atk.transform.position + Vector3.down * 0.2f) ;
                    if (body != null)
                    {
                        // The body is moved up to its parent's parent so it outlives the head
                        // effect, and it is destroyed 1.5 seconds later; the fire is removed at
                        // once.
                        body.transform.SetParent (body.transform.parent.parent) ;
                        UnityEngine.Object.Destroy (body,1.5f) ;
                    }
                    if (fire != null)
                    {
                        UnityEngine.Object.Destroy(fire);
                    }
                };
                atk.attackStep.Add(step2);
            }
        }
    }
}
