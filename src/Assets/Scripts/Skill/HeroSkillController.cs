/*
 * Builds each player's passive skill and glyph data before a battle and applies it to unit stats.
 * Every build path obtains a PlayerSkillData, initialises it from hero id and level, equipped
 * items and halo, and stores it in a static dictionary keyed by player user id. Most paths do the
 * same with a PlayerGlyphsData. Each path then runs the effects over battle copies of the Grid
 * entities with HeroSkillGridValue, and finally calls RefreshEntitySpMode. DoEffect and DoGlyphs
 * later look the stored data up by player id. ReleaseSkillData returns the stored objects and
 * clears both dictionaries and the battle copies.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//英雄技能,装备技能,光环与纹章都归此控制器管辖
public class HeroSkillController
{
    /// <summary>
    /// Skill data per player user id. A rebuild overwrites the entry for that id. ReleaseSkillData
    /// is the only code here that empties the dictionary.
    /// </summary>
    static Dictionary<int, PlayerSkillData> playerSkillDataDic = new Dictionary<int, PlayerSkillData>();
    /// <summary>
    /// Glyph data per player user id. The offline branch of CreateSkillData stores nothing here, so
    /// DoGlyphs leaves values unchanged for those players.
    /// </summary>
    static Dictionary<int, PlayerGlyphsData> playerGlyphsDataDic = new Dictionary<int, PlayerGlyphsData>();
    /// <summary>
    /// Builds data for the local player's current hero from PlayerData, stores it under the local
    /// player id and applies it to the battle entity copies. Returns at once when the socket is not
    /// connected.
    /// </summary>
    public static void CreateCurrentSkillData()
    {
        if (!WebSocketClient.instance.IsConnected) return;

        PlayerSkillData skillData = PlayerSkillData.Obtain();
        HeroInfo info = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
        // Initial is called with up to three overloads in turn: hero id and level first, then the
        // equipped item list, then the halo.
        skillData.Initial(info.id, info.level);
        var temp = new List<ItemInfo>();
        // equip maps slots to item uids. Each uid is looked up in the package, and uids with no
        // matching item are dropped.
        if (info.equip != null)
        {
            foreach (var uid in info.equip.Values)
            {
                ItemInfo value = Singleton<PlayerData>.Instance.package.Find(obj => obj.id.Equals(uid));
                if (value != null)
                    temp.Add(value);
            }
        }
        // The item overload runs only when at least one item was resolved, so it never receives an
        // empty list from this path.
        if (temp.Count > 0)
            skillData.Initial(temp);

		// The selected halo is passed straight from PlayerData here, while
		// GetHeroEntityInfoWithSkillData searches haloList for the entry marked select.
		HaloInfo haloInfo = Singleton<PlayerData>.Instance.selectHaloInfo;
		skillData.Initial (haloInfo);

		playerSkillDataDic[Singleton<PlayerData>.Instance.id] = skillData;		
		#region 纹章
		List<int> glyphsList = new List<int>();
		// The active glyph page is filtered to positive ids, so empty slots are dropped; for
		// example, a page of [3, 0, 7] yields [3, 7].
		var glyphs = Singleton<PlayerData>.Instance.glyphsList[Singleton<PlayerData>.Instance.glyphsPage];
		for(int i=0;i < glyphs.Count;i++)
		{
			if(glyphs[i] > 0)
			{
				glyphsList.Add(glyphs[i]);
			}
		}

		PlayerGlyphsData playerGlyphsData = PlayerGlyphsData.Obtain ();
		playerGlyphsData.Initial (glyphsList);
		playerGlyphsDataDic[Singleton<PlayerData>.Instance.id] = playerGlyphsData;

		#endregion

		#region 技能
		// Heroes are skipped. For each other entity, the per-player battle copy is boxed once, so
		// skill effects and then glyph effects act on the same object.
		Grid.PushCurrentEntityInfo();
		for (int i = 0; i < Grid.eneityInfos.Length; i++)
		{
			EnetityInfo entityInfo = Grid.eneityInfos[i];
			if(entityInfo.IsHero())continue;
			EnetityInfo combat = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, entityInfo.id, 1);
			object value = combat;
			skillData.DoEffect(combat.id, typeof(HeroSkillGridValue), HeroSkillBase.SkillType.All_Type, ref value);
			playerGlyphsData.DoEffect(combat.id, HeroSkillBase.SkillType.All_Type, ref value);
		}

		// Runs after the stat effects and flags the battle copies targeted by unlocked type 999
		// skills.
		RefreshEntitySpMode(info.id, info.level, Singleton<PlayerData>.Instance.id);
        #endregion
    }
	
	/// <summary>
	/// Returns a preview of troopID at the given level with the current hero's skills, the troop's
	/// equipment, the selected halo and the glyph page applied, or null when offline. Nothing is
	/// stored in the dictionaries, and the Grid battle copies are untouched.
	/// </summary>
	public static EnetityInfo GetHeroEntityInfoWithSkillData(int troopID, int level){

		if (!WebSocketClient.instance.IsConnected) return null;

		int currHeroId = Singleton<PlayerData>.Instance.currentHero;
		
		PlayerSkillData skillData = PlayerSkillData.Obtain();
		// Skills come from the current hero, whatever troopID is.
		skillData.Initial(currHeroId, Singleton<PlayerData>.Instance.GetHeroLevel(currHeroId));
		
		var temp = new List<ItemInfo>();
		// Equipment is read only when the player owns troopID; otherwise the item overload is
		// skipped.
		if(Singleton<PlayerData>.Instance.HasHero(troopID)){
			foreach (var uid in Singleton<PlayerData>.Instance.heroList[troopID].equip.Values)
			{
				ItemInfo item = Singleton<PlayerData>.Instance.package.Find(obj => obj.id.Equals(uid));
				if (item != null)
					temp.Add(item);
			}
		}
		if (temp.Count > 0)
			skillData.Initial(temp);
		
		// Picks the first halo with select set. The result is null when haloList is null or no
		// halo is selected.
		HaloInfo haloInfo = Singleton<PlayerData>.Instance.haloList != null ? Singleton<PlayerData>.Instance.haloList.Find(e =>e.select) : null;
		skillData.Initial (haloInfo);
		
		#region 纹章
		List<int> glyphsList = new List<int>();
		var glyphs = Singleton<PlayerData>.Instance.glyphsList[Singleton<PlayerData>.Instance.glyphsPage];
		for(int i=0;i < glyphs.Count;i++)
		{
			if(glyphs[i] > 0)
			{
				glyphsList.Add(glyphs[i]);
			}
		}
		
		PlayerGlyphsData playerGlyphsData = PlayerGlyphsData.Obtain ();
		playerGlyphsData.Initial (glyphsList);
		#endregion

		// Effects are applied to this level-scaled entity built by HeroUpgradeProperty, not to a
		// battle copy.
		EnetityInfo enetityInfo = Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(Grid.GetEnetityInfoByID(troopID), level);
		
		#region 技能
		object value = enetityInfo;
		skillData.DoEffect(troopID, typeof(HeroSkillGridValue), HeroSkillBase.SkillType.All_Type, ref value);
		playerGlyphsData.DoEffect(troopID, HeroSkillBase.SkillType.All_Type, ref value);
		
		#endregion
		
		return enetityInfo;
	}

    /// <summary>
    /// When online, builds data for every synced player with a non-zero user id through
    /// CreateBattleData. When offline, builds only the left and right positions through the
    /// overload that applies hero skills alone.
    /// </summary>
    public static void CreateSkillData()
    {
        if (WebSocketClient.instance.IsConnected)
        {
            foreach (var item in DFE.instance.playerSyncDataDic.Values)
            {
                // A user id of 0 marks an empty sync slot and is skipped.
                if (item.playerUserId == 0) continue;
                CreateBattleData(
                 new HeroSkillControllerPlayer()
                 {
                     id = item.playerUserId,
                     hero = item.heroInfo,
                     package = item.package,
                     halo = item.haloInfo,
                     glyphs = item.glyphsList
                 });
            }
        }
        else
        {
            PlayerSyncData player1 = DFE.instance.GetPlayerSyncDataByPos((int)BattlePos.LEFT_POS);
            PlayerSyncData player2 = DFE.instance.GetPlayerSyncDataByPos((int)BattlePos.RIGHT_POS);
            CreateSkillData(player1, player1.currentHero);
            CreateSkillData(player2, player2.currentHero);
        }
    }

    /// <summary>
    /// Applies only the hero's id and level skills, with no items, halo or glyphs. It then pushes
    /// that player's battle copies, applies the skills to each non-hero entity and stores the data
    /// under the player's user id.
    /// </summary>
    static void CreateSkillData(PlayerSyncData playerData, int troopId)
    {
        PlayerSkillData skillData = PlayerSkillData.Obtain();
        skillData.Initial(troopId, playerData.heroLv);

        Grid.PushBattleEnetityInfo(playerData.playerUserId, playerData.currentHero, playerData.heroLv);
        for (int i = 0; i < Grid.eneityInfos.Length; i++)
        {
            EnetityInfo entityInfo = Grid.eneityInfos[i];
            if(entityInfo.IsHero())continue;
            EnetityInfo combat = Grid.GetBattleEnetityInfo(playerData.playerUserId, entityInfo.id, 1);
            object value = combat;
            skillData.DoEffect(combat.id, typeof(HeroSkillGridValue), HeroSkillBase.SkillType.All_Type, ref value);
        }
        playerSkillDataDic[playerData.playerUserId] = skillData;

        RefreshEntitySpMode(playerData.currentHero, playerData.heroLv, playerData.playerUserId);
    }

    /// <summary>
    /// Sets special mode on the battle copy of every target of each type 999 skill whose lockLevel
    /// is at most heroLv. For example, lockLevel 5 is skipped at heroLv 4 and applied at heroLv 5.
    /// This method only sets the flag to true.
    /// </summary>
    static void RefreshEntitySpMode(int heroID, int heroLv, int playerUserId)
    {
        List<SkillInfo> skillList = Singleton<HeroSkillProperty>.Instance.GetHeroSkills(heroID);
        for (int i = 0; i < skillList.Count; i++)
        {
            SkillInfo info = skillList[i];
            if (info.type == 999)
            {
                if (info.lockLevel <= heroLv)
                {
                    foreach (int entityId in info.targetList)
                    {
                        EnetityInfo enetityInfo = Grid.GetBattleEnetityInfo(playerUserId, entityId, 1);
                        enetityInfo.SetModeSP(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Releases each stored object before clearing its dictionary, then clears the Grid battle
    /// copies. The next battle must rebuild all data.
    /// </summary>
    public static void ReleaseSkillData()
    {
        foreach (PlayerSkillData item in playerSkillDataDic.Values)
        {
            item.Release();
        }
        playerSkillDataDic.Clear();
        foreach (PlayerGlyphsData item in playerGlyphsDataDic.Values)
        {
            item.Release();
        }
        playerGlyphsDataDic.Clear();
        Grid.ClearBattleEnetityInfos();
    }

    /// <summary>
    /// Routes an effect to the stored skill data of playerID. With no entry, obj is left as it was
    /// and no error is raised.
    /// </summary>
    public static void DoEffect(int playerID, int targetID, System.Type handlerType, HeroSkillBase.SkillType type, ref object obj)
    {
        if (playerSkillDataDic.ContainsKey(playerID))
        {
            PlayerSkillData skillData = playerSkillDataDic[playerID];
            skillData.DoEffect(targetID, handlerType, type, ref obj);
        }
    }

	/// <summary>
	/// Same lookup as DoEffect, for glyph data. Players without glyph data leave obj unchanged.
	/// </summary>
	public static void DoGlyphs(int playerID, int targetID, HeroSkillBase.SkillType type, ref object obj){
		if(playerGlyphsDataDic.ContainsKey(playerID)){
			PlayerGlyphsData data = playerGlyphsDataDic[playerID];
			data.DoEffect(targetID, type, ref obj);
		}
	}

    //外部会提供一些信息
    static void CreateBattleData(HeroSkillControllerPlayer player)
    {
        // A null hero returns before anything is obtained or stored, so that player gets no
        // entries.
        if (player.hero == null) return;
        PlayerSkillData skillData = PlayerSkillData.Obtain();
		PlayerGlyphsData playerGlyphsData = PlayerGlyphsData.Obtain ();

        skillData.Initial(player.hero.id, player.hero.level);
        // Package and halo are passed as received, without the empty-list filter used by the local
        // paths.
        skillData.Initial(player.package);
        skillData.Initial(player.halo);
        playerSkillDataDic[player.id] = skillData;

		playerGlyphsData.Initial (player.glyphs);
		playerGlyphsDataDic [player.id] = playerGlyphsData;

        Grid.PushBattleEnetityInfo(player.id, player.hero.id, player.hero.level);
        // This loop does not skip hero entities, so heroes also receive skill and glyph effects
        // here.
        for (int i = 0; i < Grid.eneityInfos.Length; i++)
        {
            EnetityInfo entityInfo = Grid.eneityInfos[i];
            EnetityInfo combat = Grid.GetBattleEnetityInfo(player.id, entityInfo.id, 1);
            object value = combat;
            skillData.DoEffect(combat.id, typeof(HeroSkillGridValue), HeroSkillBase.SkillType.All_Type, ref value);
			playerGlyphsData.DoEffect(combat.id, HeroSkillBase.SkillType.All_Type, ref value);
        }

        RefreshEntitySpMode(player.hero.id, player.hero.level, player.id);
    }
}

/// <summary>
/// Carries one synced player's inputs into CreateBattleData. id is the user id used as the
/// dictionary key.
/// </summary>
public class HeroSkillControllerPlayer
{
    public int id;
    public HeroInfo hero;
    public List<ItemInfo> package;
    public HaloInfo halo;
	public List<int> glyphs;
}

public class HeroSkillGridValue : HeroSkillBase
{
    /// <summary>
    /// False when no skillInfo is set. Otherwise true only if troopId is listed in targetList; a
    /// negative target id matches no troop here.
    /// </summary>
    public override bool HasEffect(int troopId)
    {
        if (skillInfo == null) return false;
        if (skillInfo.targetList.Contains(troopId))
            return true;
        return false;
    }

    /// <summary>
    /// Returns false for targets that are not EnetityInfo or not targeted. Once a target matches,
    /// it returns true even if the skill type has no case below and no stat changes.
    /// </summary>
    public override bool SkillEffect(ref object target)
    {
        if (target is EnetityInfo)
        {
            EnetityInfo info = (EnetityInfo)target;
            if (!HasEffect(info.id)) return false;
            switch (skillInfo.type)
            {
                case (int)HeroSkillBase.SkillType.HP_Add:
                    // Flat bonuses to integer fields are floored, so a value of 12.7 adds 12.
                    info.hp += Mathf.FloorToInt(GetValue(0));
                    break;

                case (int)HeroSkillBase.SkillType.ATK_Add:
                    info.damage1 += GetValue(0);
                    break;

                case (int)HeroSkillBase.SkillType.MasterAdd:
                    info.damage2 += GetValue(0);
                    break;

                case (int)HeroSkillBase.SkillType.RangeAdd:
                    info.range += GetValue(0);
                    break;

                case (int)HeroSkillBase.SkillType.SpeedAdd:
                    info.weaponSpeed += GetValue(0);
                    break;

                case (int)HeroSkillBase.SkillType.MoveSpeedAdd:
                    info.moveSpeed += GetValue(0);
                    break;

                case (int)HeroSkillBase.SkillType.ReduceMoney:
                    info.income += Mathf.FloorToInt(GetValue(0));
                    break;

                case (int)HeroSkillBase.SkillType.ReducePopulation:
                    // This case reads parameter 1 rather than parameter 0.
                    info.cost += Mathf.FloorToInt(GetValue(1));
                    break;

                case (int)HeroSkillBase.SkillType.Extra_Population:
                    info.population += Mathf.FloorToInt(GetValue(0));
                    break;

                case (int)HeroSkillBase.SkillType.HP_Add_Percent:
                    // Percent cases treat the value as a fraction. For example, hp 1000 with 0.2
                    // becomes floor(1000 × 1.2) = 1200.
                    info.hp = Mathf.FloorToInt(info.hp * (1 + GetValue(0)));
                    break;

                case (int)HeroSkillBase.SkillType.ATK_Add_Percent:
                    info.damage1 = info.damage1 * (1 + GetValue(0));
                    break;

                case (int)HeroSkillBase.SkillType.Master_Add_Percent:
                    info.damage2 = info.damage2 * (1 + GetValue(0));
                    break;

                case (int)HeroSkillBase.SkillType.MoveSpeed_Add_Percent:
                    // Unlike the other percent cases, this one divides by 100, so a value of 20
                    // scales move speed by 1.2.
                    info.moveSpeed = info.moveSpeed * (1 + GetValue(0) * 0.01f);
                    break;

                case (int)HeroSkillBase.SkillType.Range_Add_Percent:
                    info.range = info.range * (1 + GetValue(0));
                    break;

                case (int)HeroSkillBase.SkillType.Atk_Speed_Add_Percent:
                    info.weaponSpeed = info.weaponSpeed * (1 + GetValue(0));
                    break;

                case (int)HeroSkillBase.SkillType.DpsAddGroupPigon:
					info.damage1 = info.damage1 + GetValue(0);
					info.damage2 = info.damage2 + GetValue(0);
                    break;

                case (int)HeroSkillBase.SkillType.ArmorAdd:
                    info.armor += GetValue(0);
                    break;

                case (int)HeroSkillBase.SkillType.CriAdd:
                    // Values are in percent points, so 5 adds 0.05.
                    info.critical += GetValue(0) * 0.01f;
                    break;

                case (int)HeroSkillBase.SkillType.DodgeAdd:
                    info.dodge += GetValue(0) * 0.01f;
                    break;

                case (int)HeroSkillBase.SkillType.AntiDodgeAdd:
                    info.anti_dodge += GetValue(0) * 0.01f;
                    break;

                case (int)HeroSkillBase.SkillType.AntiCriAdd:
                    info.anti_cri += GetValue(0) * 0.01f;
                    break;

                case (int)HeroSkillBase.SkillType.AntiCriDmgAdd:
                    info.anti_cri_damage += GetValue(0) * 0.01f;
                    break;

                case (int)HeroSkillBase.SkillType.AntiAdd:
                    {
                        // Entities with the Aoe_Anti or Bondage_Anti type are left unchanged. The
                        // bonus scales the unmodified Grid entry, not the current value.
                        if (info.antiType == RangeAtkType.Aoe_Anti || info.antiType == RangeAtkType.Bondage_Anti) 
                            break;
                        EnetityInfo cached = Grid.GetEnetityInfoByID(info.id);
                        if (info.antiType == RangeAtkType.Aoe
                            || info.antiType == RangeAtkType.AoeInit)
                        {
                            // For example, a cached damage1 of 100 and a value of 0.3 add 30,
                            // whatever bonuses were applied earlier.
                            info.damage1 += GetValue(0) * cached.damage1;
                        }
                        else if (info.antiType == RangeAtkType.BondageInit
                                 || info.antiType == RangeAtkType.Bondage)
                        {
                            info.damage2 += GetValue(0) * cached.damage2;
                        }
						break;

                    }
            }

            return true;
        }

        return false;
    }
}

/// <summary>
/// Acts only on Troop targets. For type 110 it attaches a pooled AutoHeal built from parameter 1
/// and 5f. For other types on a targeted troop, it returns true without any change.
/// </summary>
public class HeroSkillHeal : HeroSkillBase
{
    public override bool SkillEffect(ref object target)
    {
        if (target is Troop)
        {
            Troop info = (Troop)target;
            if (!HasEffect(info.troopId)) return false;
            if (skillInfo.type == 110)
            {
                AutoHeal autoHeal = PoolBase<AutoHeal>.Obtain();
                autoHeal.Init(info, GetValue(1), 5f);
                info.PushTroopComponent(autoHeal);
            }

            return true;
        }

        return false;
    }
}
