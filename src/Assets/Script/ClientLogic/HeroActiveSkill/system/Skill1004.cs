/*
 * Casts the scythe: during a paused skill-animation frame it flashes and plays a sound, then
 * releases one straight blade per evolve level. Every blade travels the skill range along the
 * facing direction with the same level damage. Only the first blade is shown with a damage
 * checker, and that blade also handles the camera zoom, sound and camera unlock. At start, every
 * blade spawns a rotated telegraph effect whose prefab is chosen from the blade's scale. The
 * loop's offsets stack the extra blades above and below the main one and shrink them.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skill 1004 - scythe.
/// Sends blades forward in a line; the number of blades grows with the evolve level.
/// </summary>
public class Skill1004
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
        prepare.Init(hero, new string[] { "idle", "skill" });
        prepare.SetTime(animTime, -1);
        // The flash and second sound are tied to a pause at a frame of the skill animation, not to
        // the attack timeline.
        prepare.SetAnimPauseAtFrame(1, 1, 0.5f, () =>
        {
            HeroActiveSkillHelper.CreateFlashVFX(hero, new []{ -0.04f, -0.0001f, 0.2f });
            SoundManager.PlaySFX("Sounds/sfx/skill_1004_effect_2");
        });
        if (hero.SwitchState(prepare))
        {
            // Sycthe head
            float delayTime = 1.73f;
            ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);
            // The entry for skillLv - 1 gives the total blade count, the first one included.
            int evolveLv = (int)info.evo_real_param[hero.skillLv - 1];

            Attack atkEntity1 = Attack._initAttack("", hero, null, 0, delayTime, Troop.DamageType.Normal, null, true);
            atkEntity1.needHurtEffect = true;

            Vector2 xDir = hero.isLeft ? Vector2.right : Vector2.left;
            DamageChecker.TargetType type = hero.isLeft ? DamageChecker.TargetType.TeamRight : DamageChecker.TargetType.TeamLeft;
            atkEntity1.SetCameraFocus (true, 0.3f, 0.08f);

            List<Attack> atkEntities = new List<Attack>();
            atkEntities.Add(atkEntity1);

            for (int i = 1; i < evolveLv; i++)
            {
                Attack atkEntity = Attack._initAttack("", hero, null, 0, delayTime, Troop.DamageType.Normal, null, true);
                atkEntity.needHurtEffect = true;

                atkEntities.Add(atkEntity);
            }

            for (int i = 0; i < atkEntities.Count; i++)
            {
                Attack atk = atkEntities[i];
                atk.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, hero.skillLv));
                atk.z = hero.z;

                AttackStep step = AttackStep.Obtain("", "VFX");
                float range = (float)info.range;
                // Overwrites the speed on the skill info returned by HeroSkillProperty before each
                // path is built, so every blade moves at 3.9.
                info.speed = 3.9f;
                step.path = AttackPath.Obtain(AttackPath.Type.Line, null, xDir, (float)info.speed, AttackPath.EndCondition.Distance, GlobalConfig.FloatList(range));
                // Main attack
                if (i == 0)
                {
                    step.checker = DamageChecker.Obtain(type, null, atk.damage, false, DamageChecker.Type.Rectangle, GlobalConfig.FloatList(info.area, info.areaByLevel(hero.skillLv)));
                    step.onFinishStep = (atkEntity) =>
                    {
                        GameCamera.instance.SkillUnlockCamera((int)hero.playerID);
                    }; 
                }
                step.onStartStep = (atkEntity) =>
                {
                    // Main attack only
                    if (atkEntity == atkEntity1)
                    {
                        GameCamera.instance.SkillSetPPM((int)hero.playerID, 140f);
                        SoundManager.PlaySFX("Sounds/sfx/skill_1004_effect_1");
                    }

                    //VFX telegraph
                    GameObject go = new GameObject();
                    UnityEngine.Object.Destroy(go, 3f);
                    go.transform.SetParent(DFE.instance.transform);
                    atkEntity.SetPosition();
                    go.transform.position = atkEntity.transform.position;

                    // For a positive faceDirection the holder is turned 180 degrees about Y so the
                    // blade effect faces the way the blade moves.
                    if (atkEntity.faceDirection > 0)
                    {
                        go.transform.localRotation = Quaternion.Euler(new Vector3(0, 180, 0));
                    }
                    GameObject effGo = null;
                    // The scale is set later in the loop but is read when the step starts. Blade 0
                    // (1.7) uses blade_1, blades 1 and 2 (1.36) use blade_2, and blades 3 and 4
                    // (1.02) use blade_3.
                    if (atkEntity.scale > 1.5f)
                    {
                        effGo = GameObjectPool.Instantiate("Particles/blade_1", go.transform);
                    }
                    else if (atkEntity.scale > 1.2f)
                    {
                        effGo = GameObjectPool.Instantiate("Particles/blade_2", go.transform);
                    }
                    else
                    {
                        effGo = GameObjectPool.Instantiate("Particles/blade_3", go.transform);
                    }

                    Animation animation = effGo.GetComponent<Animation>();
                    if (animation != null)
                    {
                        animation.Play();
                    }
                };
                atk.attackStep.Add(step);

                // Blades pair up by sock = ceil(i/2): odd i drops below and shrinks its offset by
                // 5% per pair, even i rises above and grows it by 15%. For a left-side hero, i=1
                // moves x by -0.1425 and y by -0.19. i=2 moves x by -0.069, because the 0.4 factor
                // applies to the first upper blade, and y by +0.23.
                int sock = Mathf.CeilToInt ( (float)i / 2.0f );
                float offDir1 = (i % 2 == 0) ? 1f : -1f;
                float offDir2 = hero.isLeft ? -1f : 1f;
                if (offDir1 < 0)
                {
                    offDir1 = offDir1 * (1 - 0.05f * sock);
                    offDir2 = offDir2 * (1 - 0.05f * sock);
                }
                else
                {
                    offDir1 = offDir1 * (1 + 0.15f * sock);
                    offDir2 = offDir2 * (1 + 0.15f * sock);
                    if(sock == 1)
                        offDir2 = offDir2 * 0.4f;
                }

                atk.x = atk._x + offDir2* 0.15f * sock;
                atk.y = atk._y + offDir1* 0.2f * sock ;

                // Each pair is 20% smaller than the main blade's 1.7: pair 1 gets 1.36 and pair 2
                // gets 1.02.
                atk.scale = ( 1.0f - 0.2f * sock) * 1.7f ;

                atk.faceDirection = atk.faceDirection;
            }
        }
    }
}
