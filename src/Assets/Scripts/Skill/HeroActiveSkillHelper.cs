/*
 * Static helpers for hero active skills. DoActiveSkill checks the hero, starts the skill HUD,
 * dispatches by skill ID to the matching Skill10xx.InitAttack and then locks and zooms the camera
 * on the hero. Most other methods are effects with a (target, object) signature that attack steps
 * call as handlers with a boxed parameter; Skill1001, for instance, passes the skill level to
 * SkillSlowdown. Effects reuse a troop component already on the target or take one from the pool
 * and push it. Target finders pick enemy heroes or troops, and SyncSkillEntity rebuilds skill
 * results sent for a player, mostly on clients that are not room master.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroActiveSkillHelper
{
    /// <summary>
    /// Shared by every SlowdownMoveSpeed call; whatever value was last assigned is used.
    /// </summary>
    public static float _slowPct = 0f;

    /// <summary>
    /// 当前英雄释放技能
    /// </summary>
    /// <param name="hero"></param>
    public static void DoActiveSkill(Troop hero)
    {
        // Only living boss troops (heroes) can cast.
        if (hero == null || !hero.isBoss || !hero.isAlive)
            return;

        hero.faceDirection = hero.isLeft ? -1 : 1;
        //播放动画
        IngamePage.Instance.skill_hud.Init((int)hero.troopId, (int)hero.skillLv);

        var skillInfo = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);

		// An unknown skill ID returns here, before the camera is locked.
		if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_TIME_SLOW) Skill1001.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_CHARGE_ATTACK) Skill1002.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_SHURIKEN) Skill1003.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_SWORD_SPIRIT) Skill1004.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_DRAGON) Skill1005.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_FALLING_STONE) Skill1006.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_TORNADO) Skill1007.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_THUNDER_CLAP) Skill1008.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_GATE_OF_BABYLON) Skill1009.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_1010) Skill1010.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_1011) Skill1011.InitAttack(hero);
        else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_1012) Skill1012.InitAttack(hero);
		else return;

        // Locks the camera to the player, sets PPM to 400 and looks at the hero over 0.2 s.
        GameCamera.instance.SkillLockCamera((int)hero.playerID);
		GameCamera.instance.SkillSetPPM((int)hero.playerID, 400f);
		GameCamera.instance.SkillLookAt((int)hero.playerID, hero.transform.position, 0.2f);
    }


    /// <summary>
    /// 创建闪光vfx
    /// </summary>
    /// <param name="offset">技能释放相对于英雄的坐标偏移值</param>
    public static void CreateFlashVFX(Troop hero, float[] offset)
    {
        var os = offset;
        // offset needs at least three entries (x, y, z), and x is mirrored for left-side heroes.
        // E.g. offset {1, 2, 0} on a left hero spawns at _x - 1, _y + 2, z.
        var t = hero.isLeft ? -os[0] : os[0];
        var _vfx = AnimObj.Init("VFX", "skill_flash", hero._x + t, hero._y + os[1], hero.z + os[2]);
        _vfx.faceDirection = hero.faceDirection;

        SoundManager.PlaySFX("Sounds/sfx/hero_skill");
    }

    /// <summary>
    /// 技能效果:时缓
    /// </summary>
    public static void SkillSlowdown(Troop target, object level)
    {
        if (target == null) return;

		// An existing Slowdown is rolled back and re-initialised, so repeated hits refresh the
		// effect instead of stacking a second component.
		var comp = (Slowdown)target.FindTroopComponent(typeof(Slowdown));
		if (comp == null)
		{
			comp = PoolBase<Slowdown>.Obtain();
			target.PushTroopComponent(comp);
		}
		else
		{
			comp.Rollback();
		}

        var activeSkillInfo = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(ActiveSkillInfo.ACT_SKI_TIME_SLOW);
        // level must be a boxed int; casting another boxed type throws.
        var spd = ActiveSkillInfo.RealValue(activeSkillInfo.damage, activeSkillInfo.damage_add, (int)level);

		// Reads evo_real_param[level - 1], so level must be between 1 and the array length; level
		// 2 reads index 1.
		var time = (float)activeSkillInfo.evo_real_param[(int)level - 1];
		// Passes spd and its reciprocal; e.g. spd 0.5 gives 2. With spd 0 the reciprocal is
		// infinity.
		comp.Init(target, time, spd, 1f / spd);
    }

    /// <summary>
    /// boss技能效果:沉默
    /// </summary>
    public static void SkillSilence(Troop target, object time)
    {
        // Only bosses that are not invincible are silenced. time must be a boxed float; a boxed
        // double would throw on the cast.
        if (target == null || !target.isBoss || target.invincible) return;
        var t = (float)time;

		// Unlike the slowdown, an existing Silencing is re-initialised without a rollback.
		var comp = (Silencing)target.FindTroopComponent(typeof(Silencing));
		if (comp == null)
		{
			comp = PoolBase<Silencing>.Obtain();
			target.PushTroopComponent(comp);
		}
		
		comp.Init(target, t);
    }

    /// <summary>
    /// 完整技能效果:隐身
    /// </summary>
    public static void SkillHideIn(Troop target, object obj)
    {
        if (target == null || !target.isBoss) return;

        //播放漩涡
        var animObj = (AnimObj)obj;
        // obj is the vortex animation; a null obj skips it.
        if (animObj != null) animObj.gameObject.SetActive(true);
        //镜头增加幅度
        GameCamera.instance.SkillSetPPM((int)target.playerID, 200f);

        //隐身
        var comp = (Hiding)target.FindTroopComponent(typeof(Hiding));
		if (comp == null)
		{
			comp = PoolBase<Hiding>.Obtain();
			target.PushTroopComponent(comp);
		}
		comp.Init(target);
    }

    /// <summary>
    /// 完整技能效果:显形
    /// </summary>
    public static void SkillHideOut(Troop target, object obj)
    {
        if (target == null || !target.isBoss) return;

        //移除漩涡
        var animObj = (AnimObj)obj;
        if (animObj != null) animObj.destroyGameObject("Prefabs/AnimObj");
        //显形
        var comp = (Hiding)target.FindTroopComponent(typeof(Hiding));
        // Leaves hiding only if a Hiding component is present, then always switches the troop to
        // the "land" animation state.
        if (comp != null) comp.Leave();

        //落地
        var state = (AnimState)StateBase.Obtain(typeof(AnimState));
        // Takes a pooled state when one is available, otherwise creates a new one.
        if (state == null) state = new AnimState();

        state.Init(target, "land");
        state.SetTime(-1f);
        target.SwitchState(state);
    }

    /// <summary>
    /// 播放动画
    /// </summary>
    public static void SkillAnimOn(Troop target, object obj)
    {
        var animObj = (AnimObj)obj;
        if (animObj != null) animObj.gameObject.SetActive(true);
    }

    /// <summary>
    /// 移除动画
    /// </summary>
    public static void SkillAnimOff(Troop target, object obj)
    {
        var animObj = (AnimObj)obj;
        if (animObj != null) animObj.destroyGameObject("Prefabs/AnimObj");
    }

    public static void SkillCameraFollowOff(Troop target, object obj)
    {
        // Turns off the attack's camera focus; a null obj does nothing.
        var atk = (Attack)obj;
        if (atk != null)
        {
            atk.SetCameraFocus(false, 0f, 0.06f);
        }
    }

    /// <summary>
    /// 移除飓风
    /// </summary>
    public static void SkillTornadoHide(Attack atk, object list)
    {
        // Destroys every tornado and clears the list, so a second call finds nothing to remove.
        var tornadoList = (List<TornadoObj>)list;
        if (tornadoList != null)
        {
            for (int i = 0; i < tornadoList.Count; i++)
            {
                var to = tornadoList[i];
                to.DestroyObject();
            }

            tornadoList.Clear();
        }
    }

    /// <summary>
    /// boss使用专门的限制其他技能方式
    /// </summary>
    public static void SkillStun(Troop target, object time)
    {
        // Only non-boss troops are stunned; bosses are limited with SkillSilence instead.
        if (target == null || target.isBoss) return;

        var t = (float)time;
        var state = (StunState)StateBase.Obtain(typeof(StunState));
        if (state == null) state = new StunState();
        state.Init(target, t);
        target.SwitchState(state);
    }

    /// <summary>
    /// 非英雄单位专属的减速移速buff
    /// </summary>
    public static void SlowdownMoveSpeed(Troop target, object time)
    {
        if (target == null || target.isBoss) return;

        var t = (float)time;
        var effect = target.FindTroopComponent(typeof(MoveSlowdown)) as MoveSlowdown;
        if (effect == null)
        {
            effect = PoolBase<MoveSlowdown>.Obtain();
            target.PushTroopComponent(effect);
        }else
        {
            effect.Rollback();
        }
        // Uses _slowPct as it is at call time; an existing effect is rolled back first.
        effect.Init(target, t, _slowPct);
    }

    /// <summary>
    /// selfHero 当前使用技能的英雄
    /// </summary>
    public static Troop FindClosedEnemyHero(Troop selfHero)
    {
        // Picks the enemy boss closest to the hero by Manhattan distance; e.g. a boss offset by
        // (3, -4) scores 7. Ties keep the first found, and null is returned when no living enemy
        // boss exists.
        Troop hero = null;
        var minDis = float.MaxValue;
        var selfSide = selfHero.isLeft;

        for (int i = 0; i < DFE.instance.playerSyncDataDic.Count; i++)
        {
            // Looks up positions 1 through the count of playerSyncDataDic.
            var playerData = DFE.instance.GetPlayerSyncDataByPos(i + 1);
            if (playerData != null && playerData.boss != null && playerData.boss.isAlive && playerData.boss.isLeft != selfSide)
            {
                var dis = Mathf.Abs(playerData.boss._x - selfHero._x) + Mathf.Abs(playerData.boss._y - selfHero._y);
                if (dis < minDis)
                {
                    hero = playerData.boss;
                    minDis = dis;
                }
            }
        }

        return hero;
    }

    /// <summary>
    /// 随机找到一个敌方小兵
    /// </summary>
    /// <returns></returns>
    public static Troop FindRandomEnemyTroop(bool findInLeft)
    {
        // findInLeft true searches teamA. Scanning starts at a random index and wraps with modulo,
        // visiting each index once; e.g. Count 5 with start 3 visits 3, 4, 0, 1, 2. An empty team
        // returns null.
        var bTeam = findInLeft ? DFE.instance.teamA : DFE.instance.teamB;
        var startPos = UnityEngine.Random.Range(0, bTeam.Count - 1);

        for (int i = 0; i < bTeam.Count; i++)
        {
            var pos = (i + startPos) % bTeam.Count;
            var m = bTeam[pos];
            if (m != null && m.isAlive && !m.untargetable && !m.isBoss)
            {
                return m;
            }
        }
        return null;
    }

    public static Troop FindRandomEnemyTroopInRange(bool findInLeft, Vector2 origin, float r)
    {
        var bTeam = findInLeft ? DFE.instance.teamA : DFE.instance.teamB;
        var startPos = UnityEngine.Random.Range(0, bTeam.Count - 1);

        // Compares squared distances so no square root is needed; a troop exactly on the radius
        // counts.
        var r2 = r * r;
        for (int i = 0; i < bTeam.Count; i++)
        {
            var pos = (i + startPos) % bTeam.Count;
            var m = bTeam[pos];
            if (!m.isAlive || m.untargetable || m.isBoss)
                continue;

            var dx = m._x - origin.x;
            var dy = m._y - origin.y;
            if (dx*dx + dy*dy <= r2)
                return m;
        }
        return null;
    }

    /// <summary>
    /// 同步技能生成的实体
    /// </summary>
    public static void SyncSkillEntity(int playerID, int[] targets, int[] troopArray = null, float[] paramArray = null)
    {
        var playerData = DFE.instance.GetPlayerSyncData(playerID);
        if (playerData == null || playerData.boss == null) return;

        var skillInfo = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)playerData.boss.troopId);
        
        if (RoomData.isRoomMaster && troopArray == null)
        {
            //本地有客户端的临时数据,不需要重新计算,直接用技能释放
            return;
        }

        // Damage for the caster's skill level, floored to an int.
        var realDamage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, (int)playerData.boss.skillLv));
        // Enemies are the team opposite the caster's side.
        var enemies = playerData.boss.isLeft ? DFE.instance.teamB : DFE.instance.teamA;

        if (skillInfo.skillID == ActiveSkillInfo.ACT_SKI_THUNDER_CLAP)
        {
            //攻击
            if (!RoomData.isRoomMaster)
            {
                var _x = 0f;
                var _y = 0f;
                if (targets != null)
                {
                    for (int i = 0; i < targets.Length; i++)
                    {
                        // Targets are matched by netId, and unmatched IDs are skipped. The last
                        // hit position is kept for the summoned troops below.
                        var t = enemies.Find(m => m.netId == targets[i]);
                        if (t != null)
                        {
                            Attack.InitAttackLightning(playerData.boss, t, realDamage,
                                skillInfo.paramDic.GetValue("time", 0f), skillInfo.area
                                );
                            _x = t._x;
                            _y = t._y;
                        }
                    }
                }

                if (paramArray != null)
                {
                    // paramArray holds x, y pairs; a trailing odd value is ignored, so length 5
                    // gives pairs (0, 1) and (2, 3).
                    for (int i = 0; i < paramArray.Length - 1; i += 2)
                    {
                        _x = paramArray[i];
                        _y = paramArray[i + 1];
                        Attack.InitAttackLightning(playerData.boss, _x, _y, realDamage,
                            skillInfo.paramDic.GetValue("time", 0f), skillInfo.area
                            );
                    }
                }

                //召唤兵
                if (troopArray != null)
                {
                    // troopArray holds netID, troopID pairs. Each unit is placed at the last
                    // lightning position, or at (0, 0) when there was none.
                    for (int i = 0; i < troopArray.Length - 1; i += 2)
                    {
                        var netID = troopArray[i];
                        var troopID = troopArray[i + 1];
                        var t = DFE.instance.CreateUnit(playerData, troopID, netID);
                        t.x = _x;
                        t.y = _y;
                    }
                }
            }
        }
        else if (skillInfo.skillID == ActiveSkillInfo.ACT_SKI_FALLING_STONE)
        {
            if (!RoomData.isRoomMaster)
            {
                if (targets != null)
                {
                    for (int i = 0; i < targets.Length; i++)
                    {
                        var t = enemies.Find(m => m.netId == targets[i]);
                        if (t != null)
                        {
                            Attack.InitAttackMeteor(playerData.boss, t, realDamage);
                        }
                    }
                }

                if (paramArray != null)
                {
                    for (int i = 0; i < paramArray.Length - 1; i += 2)
                    {
                        var x = paramArray[i];
                        var y = paramArray[i + 1];
                        
                        Attack.InitAttackMeteor(playerData.boss, x, y, realDamage);
                    }
                }
            }
        }
        else if (skillInfo.skillID == ActiveSkillInfo.ACT_SKI_1011)
        {
            // Here troopArray holds one entry per summon. targets is index-aligned with it, and
            // summons beyond the targets' length get a null target.
            var ei = GetSummonEntity((int)skillInfo.skillID, playerData.heroSkillLv);
            Troop t = null;
            var tLength = targets != null ? targets.Length : 0;
            var hLength = troopArray != null ? troopArray.Length : 0;

            for (int i = 0; i < hLength; i++)
            {
                t = null;
                if (i < tLength)//存在指定的攻击目标
                {
                    t = enemies.Find(m => m.netId == targets[i]);
                }
                var hero = SummonState.SummonEntity(playerID, troopArray[i], ei, t);
                SummonState.AddSummonState(hero);
                SummonState.AddLifeTime(hero, skillInfo.paramDic.GetValue("time", 0f));
            }
            // The shared entity info goes back to its pool once, after all summons are created.
            ei.Release();
        }
    }

    /// <summary>
    /// Builds a pooled summon entity for the skill and returns null when the skill is not found.
    /// Identity fields are fixed; hp and move speed come from paramDic, and damage comes from the
    /// level scaling, floored. The caller owns the result and must Release it.
    /// </summary>
    public static EnetityInfo GetSummonEntity(int skillID, int skillLV)
    {
        var skillInfo = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(skillID);
        if (skillInfo == null) return null;

        var entity = EnetityInfo.Obtain();
        entity.name = "SkullKnight";
        entity.id = 33;
        entity.damageType = 0;
        entity.hidden = true;
        entity.antiType = 1;
        entity.cost = 0; entity.income = 0f; entity.population = 0;
        entity.hp = skillInfo.paramDic.GetValue("hp", 4000);
        entity.armorTypeID = 1; entity.armor = 0f;
        entity.moveSpeed = skillInfo.paramDic.GetValue("move_spd", 2f);
        entity.damage1 = entity.damage2 = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, skillLV));
        entity.range = (float)skillInfo.area;
        entity.weaponSpeed = skillInfo.speed;
        entity.critical = entity.dodge = entity.anti_dodge = entity.anti_cri = entity.anti_cri_damage = 0f;
        entity.ss = entity.wss = entity.hwss = entity.spDesc = string.Empty;
        entity.antagonism = 0f;
        entity.glyphsLv = entity.chip = 0;

        entity.PushSkill("{\"id\":3}", false);
        return entity;
    }
}
