/*
 * Prepares and captures troop formations for a battle setup. PrepareGame clears the shared sync
 * dictionary on DFE.instance, then picks a mode from its flags. It registers the local player at
 * position 1 and, unless the view or formation-editing branch returns early, an opponent at
 * position 2. Where a formation applies, it loads the troops into dataList through SaveToCrtList.
 * The save methods read the live teamA/teamB troops back out, either into the left/right snapshot
 * lists or into a comma-separated text file. CopyFrom moves a snapshot back into dataList.
 */
using System;
using UnityEngine;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using System.IO;
using System.Collections.Generic;

[Serializable]
public class TroopData
{
    public ObscuredByte id;
    public ObscuredFloat x;
    public ObscuredFloat y;
}

public class EmbattleData : Singleton<EmbattleData>
{
    /// <summary>
    /// Opponent profile fields. The level branch of PrepareGame fills them, and the opponent's
    /// non-battle branch reads them back; any other mode reuses whatever values they already hold.
    /// </summary>
    public int playerId;
    public string playerName;
    public string country;
    public int guildId;
    public string guildName;
    public string title;
    public int heroId;
    public int heroLv;
    public int activeSkillLv;

    /// <summary>
    /// dataList is the formation currently in use, with x normalised to the non-positive side.
    /// lDataList and rDataList are snapshots of the left and right teams taken by SaveToOldList.
    /// </summary>
    public List<TroopData> dataList = new List<TroopData>();
    public List<TroopData> lDataList = new List<TroopData>();
    public List<TroopData> rDataList = new List<TroopData>();

    public void PrepareGame()
    {
        // Cleared first so entries from an earlier game don't remain in the dictionary that every
        // branch below writes into.
        DFE.instance.ClearSyncData();

        if (DFE.instance.embattleLevels)
        {
            LevelData levelData = Singleton<EmbattleConfig>.Instance.GetLevelData(DFE.instance.LevelID);
            PlayerSyncData player = Singleton<PlayerData>.Instance.CreateSelfSyncData();
            player.population = (int)levelData.population;
            player.money = (int)levelData.money;
            // Income is seeded from the level's money value, so a level granting 3000 money also
            // yields 3000 income.
            player.income = (int)levelData.money;

            player.SetPos(1, true, 1);
            // Keyed by user id, so a second entry with the same id replaces this one.
            DFE.instance.playerSyncDataDic[player.playerUserId] = player;

            HeroInfo heroInfo = levelData.heroInfo;
            List<TroopData> dataArr = levelData.levelData;
            SaveToCrtList(dataArr);

            // The opponent's id comes from the room type cast to int, and it is later used as the
            // opponent's dictionary key.
            playerId = (int)DFE.instance.roomType;
            playerName = Localization.Get("mode5", true);
            guildId = 0;
            guildName = string.Empty;
            title = string.Empty;
            heroId = heroInfo.id;
            heroLv = heroInfo.level;
            activeSkillLv = heroInfo.skillLV;
        }
        else if (DFE.instance.viewMode)
        {
            PlayerSyncData crtPlayer = PlayerSyncData.Obtain();
            crtPlayer.playerUserId = DFE.instance.LevelManor.playerUserId;
            crtPlayer.playerNickName = DFE.instance.LevelManor.playerNickName;
            crtPlayer.guildId = Singleton<GuildData>.Instance.id;
            crtPlayer.guildName = Singleton<GuildData>.Instance.name;
            crtPlayer.currentHero = DFE.instance.LevelManor.heroInfo.id;
            crtPlayer.heroLv = DFE.instance.LevelManor.heroInfo.level;
            crtPlayer.heroSkillLv = DFE.instance.LevelManor.heroInfo.skillLV;
            crtPlayer.gold = 0;
            crtPlayer.crystal = 0;
            crtPlayer.skillTimes = 0;
            crtPlayer.population = 200;
            crtPlayer.money = 20000;
            crtPlayer.SetPos(1, true, 1);
            crtPlayer.InitTroopSkillSwitch();
            DFE.instance.playerSyncDataDic[crtPlayer.playerUserId] = crtPlayer;
            string formationStr = DFE.instance.LevelManor.formation;
            // The stored formation is a Base64 string that is decompressed and then parsed into
            // level data before its troops are copied.
            string uncompressFormation = MyUtils.DecompressStringFromBase64String(formationStr);
            LevelData levelData = EmbattleConfig.ParseLevelData(uncompressFormation);
            SaveToCrtList(levelData.levelData);
            return;
        }
        else if (DFE.instance.embattleFormation || DFE.instance.embattleBattle)
        {
            PlayerSyncData crtPlayer = Singleton<PlayerData>.Instance.CreateSelfSyncData();
            crtPlayer.money = Singleton<PlayerData>.Instance.embattleData.moneyMax;
            crtPlayer.population = Singleton<PlayerData>.Instance.embattleData.populationMax;
            crtPlayer.income = crtPlayer.money;

            crtPlayer.SetPos(1, true, 1);
            DFE.instance.playerSyncDataDic[crtPlayer.playerUserId] = crtPlayer;

            // Editing the player's own formation also returns early, so no opponent is created in
            // that mode.
            if (DFE.instance.embattleFormation)
            {
                crtPlayer.money = Singleton<PlayerData>.Instance.embattleData.moneyMax;
                string formationStr = null;
                if (Singleton<PlayerData>.Instance.embattleData.formation != null)
                {
                    formationStr = Singleton<PlayerData>.Instance.embattleData.formation.data;
                }
                // With no stored formation, or an empty one, the editor starts from an empty
                // dataList instead of keeping the previous troops.
                if (formationStr != null && formationStr.Length > 0)
                {
                    string uncompressFormation = MyUtils.DecompressStringFromBase64String(formationStr);
                    LevelData levelData = EmbattleConfig.ParseLevelData(uncompressFormation);
                    SaveToCrtList(levelData.levelData);
                }
                else
                {
                    dataList.Clear();
                }
                return;
            }
            else if (DFE.instance.embattleBattle)
            {
                // Battle money is capped by both storage and maximum. For example, 5000 silver in
                // storage with a 8000 maximum gives 5000.
                crtPlayer.money = Mathf.Min(Singleton<PlayerData>.Instance.embattleData.silverInStorage, Singleton<PlayerData>.Instance.embattleData.moneyMax);
                string formationStr = DFE.instance.LevelManor.formation;
                // Falls back to the default formation when the opponent has none.
                if (string.IsNullOrEmpty(formationStr))
                {
                    formationStr = FormationInfo.Default.data;
                }
                string uncompressFormation = MyUtils.DecompressStringFromBase64String(formationStr);
                LevelData levelData = EmbattleConfig.ParseLevelData(uncompressFormation);
                SaveToCrtList(levelData.levelData);
            }
        }
        else
        {
            PlayerSyncData crtPlayer = Singleton<PlayerData>.Instance.CreateSelfSyncData();
            crtPlayer.population = 200;
            crtPlayer.money = 20000;
            crtPlayer.income = crtPlayer.money;

            crtPlayer.SetPos(1, true, 1);
            DFE.instance.playerSyncDataDic[crtPlayer.playerUserId] = crtPlayer;
        }

        PlayerSyncData player2 = PlayerSyncData.Obtain();
        // In a real battle the opponent is a human profile copied from LevelManor, including its
        // items and infos, and is not AI. Otherwise it is an AI built from the fields set earlier.
        if (DFE.instance.embattleBattle)
        {
            player2.playerUserId = DFE.instance.LevelManor.playerUserId;
            player2.playerNickName = DFE.instance.LevelManor.playerNickName;
            player2.currentHero = DFE.instance.LevelManor.heroInfo.id;
            player2.heroLv = DFE.instance.LevelManor.heroInfo.level;
            player2.heroSkillLv = DFE.instance.LevelManor.heroInfo.skillLV;
            player2.ai = false;
            player2.package = DFE.instance.LevelManor.package;
            player2.glyphsList = DFE.instance.LevelManor.glyphsList;
            player2.petInfo = DFE.instance.LevelManor.petInfo;
            player2.haloInfo = DFE.instance.LevelManor.haloInfo;
            player2.heroInfo = DFE.instance.LevelManor.heroInfo;
            player2.country = DFE.instance.LevelManor.country;
            player2.guildId = DFE.instance.LevelManor.guildId;
            player2.guildName = DFE.instance.LevelManor.guildName;
            player2.title = DFE.instance.LevelManor.title;
        }
        else
        {
            player2.playerUserId = playerId;
            player2.playerNickName = Localization.Get("mode5", true);
            player2.country = Singleton<PlayerData>.Instance.country;
            player2.guildId = guildId;
            player2.guildName = guildName;
            player2.currentHero = heroId;
            player2.heroLv = heroLv;
            player2.heroSkillLv = activeSkillLv;
            player2.ai = true;
            player2.title = title;
        }
        player2.gold = 0;
        player2.crystal = 0;
        player2.skillTimes = 0;

        // The opponent always takes position 2, opposite the local player's position 1.
        player2.SetPos(2, true, 1);
        player2.InitTroopSkillSwitch();
        DFE.instance.playerSyncDataDic[player2.playerUserId] = player2;
    }


    /// <summary>
    /// Snapshots teamA's non-boss troops, groups them by troop id in first-seen order, and writes
    /// them to a file.
    /// </summary>
    public void SaveToList()
    {
        List<Troop> allTroops = DFE.instance.teamA;
        var troopDic = new Dictionary<int, List<TroopData>>();
        for (int i = 0; i < allTroops.Count; i++)
        {
            Troop troop = allTroops[i];
            if (troop.isBoss)
                continue;
            TroopData troopData = new TroopData();
            // The id is stored as a byte, so only the low eight bits of troopId are kept. The same
            // narrowed value is then used as the grouping key.
            troopData.id = (byte)troop.troopId;
            troopData.x = troop._x;
            troopData.y = troop._y;
            if (!troopDic.ContainsKey(troopData.id))
            {
                troopDic[troopData.id] = new List<TroopData>();
            }
            troopDic[troopData.id].Add(troopData);
        }
        _saveToFile(troopDic);
    }

    /// <summary>
    /// File layout: a fixed leading record, then for each id group ",id,count" followed by that
    /// many ",x,y" pairs. For example, id 5 with troops at (1,2) and (3,4) appends ",5,2,1,2,3,4".
    /// </summary>
    void _saveToFile(Dictionary<int, List<TroopData>> troopDic)
    {
        // Written under the application's data folder. FileMode.Create replaces any existing file.
        FileStream stream = new FileStream(Path.Combine(Application.dataPath, "embattle.txt"), FileMode.Create);
        stream.SetLength(0);
        StreamWriter sw = new StreamWriter(stream, Encoding.Default);
        sw.Write("1001,1,30,18");
        var enumerator = troopDic.GetEnumerator();
        while (enumerator.MoveNext())
        {
            int key = enumerator.Current.Key;
            List<TroopData> value = enumerator.Current.Value;
            sw.Write(string.Format(",{0},{1}", key, value.Count));
            for (int i = 0; i < value.Count; i++)
            {
                TroopData data = value[i];
                sw.Write(string.Format(",{0},{1}", data.x, data.y));
            }
        }
        // Flushing before closing the writer and the stream ensures the buffered text reaches the
        // file.
        sw.Flush();
        sw.Close();
        stream.Close();
    }

	/// <summary>
	/// Replaces the left or right snapshot with that team's non-boss troops. Right-side x values
	/// are negated, so a teamB troop at x=4 is stored at -4, matching the left side's orientation.
	/// </summary>
	public void SaveToOldList(bool isLeft)
	{
		List<TroopData> saveList = isLeft ? lDataList : rDataList;
		saveList.Clear();
		List<Troop> allTroops = isLeft ? DFE.instance.teamA : DFE.instance.teamB;
		for (int i = 0; i < allTroops.Count; i++)
		{
			Troop troop = allTroops[i];
			if (troop.isBoss)
				continue;
			TroopData troopData = new TroopData();
			troopData.id = (byte)troop.troopId;
			troopData.x = troop._x;
			troopData.y = troop._y;
			if (!isLeft)
			{
				troopData.x = -troopData.x;
			}
			saveList.Add(troopData);
		}
	}

	/// <summary>
	/// A null source leaves dataList unchanged, but an empty list clears it. Each entry is copied
	/// into a new TroopData, so later edits don't touch the source list.
	/// </summary>
	public void SaveToCrtList(List<TroopData> fromList)
	{
		if (fromList == null)
            return;
		
		dataList.Clear();
		
		for (int i = 0; i < fromList.Count; i++)
		{
			TroopData troopData = new TroopData();
			troopData.id = fromList[i].id;
			troopData.x = fromList[i].x;
			troopData.y = fromList[i].y;
			// Forces every x onto the non-positive side: 3.5 becomes -3.5, while -2 and 0 stay as
			// they are.
			if (troopData.x > 0)
			{
				troopData.x = -troopData.x;
			}
			dataList.Add(troopData);
		}
	}

    /// <summary>
    /// Restores the chosen side's snapshot into dataList, applying the same x normalisation.
    /// </summary>
    public void CopyFrom(bool isLeft)
    {
        List<TroopData> fromList = isLeft ? lDataList : rDataList;
        SaveToCrtList(fromList);
    }
}
