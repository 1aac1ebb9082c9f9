/*
 * Stages a two-sided preview battle in the DFE engine. Callers first record each side's hero,
 * troop list and spawn positions. PrepareGame then clears sync data, registers two players with
 * user ids 11 and 12 at positions 1 and 2, starts the game, and creates hero units and troops from
 * that recorded setup. The setup is kept locally, so RespawnTroops can rebuild the same troops
 * after KillTroops. Camera position and pixels-per-meter are written straight to the tk2dCamera
 * taken in Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class PreviewGameManager : MonoBehaviour
{
    tk2dCamera _camera;
    Vector2 leftHeroPos;
    Vector2 rightHeroPos;
    Vector2 leftTroopPos;
    Vector2 rightTroopPos;

    /// <summary>
    /// Filled by SetHero and read by PrepareGame. Clear sets only id to -1 and leaves the other
    /// fields as they were.
    /// </summary>
    HeroInfo leftHero = new HeroInfo();
    HeroInfo rightHero = new HeroInfo();
    /// <summary>
    /// Each list holds one entry per unit, so an id appears once per soldier. The lists survive
    /// KillTroops and RespawnTroops and are emptied only by Clear.
    /// </summary>
    List<int> leftTroops = new List<int>();
    List<int> rightTroops = new List<int>();

    private void Awake()
    {
        _camera = GetComponent<tk2dCamera>();
    }

    public void SetHero(bool isLeft, int heroID, int heroLv, int skillLv, int skinId = 0)
    {
        var heroInfo = isLeft ? leftHero : rightHero;
        heroInfo.id = heroID;
        heroInfo.level = heroLv;
        heroInfo.skillLevel = skillLv;
        heroInfo.skinId = skinId;
    }

    public void PushTroops(bool isLeft, int troopID, int num)
    {
        List<int> troopList = isLeft ? leftTroops : rightTroops;
        // Calls accumulate: pushing id 7 with num 3 twice leaves six 7s. A num of zero or less
        // adds nothing.
        for (int i = 0; i < num; i++)
        {
            troopList.Add(troopID);
        }
    }

    public void SetHeroPos(bool isLeft, Vector2 pos)
    {
        if(isLeft)
        {
            leftHeroPos = pos;
        }
        else
        {
            rightHeroPos = pos;
        }
    }

    public void SetTroopPos(bool isLeft, Vector2 pos)
    {
        if (isLeft)
        {
            leftTroopPos = pos;
        }
        else
        {
            rightTroopPos = pos;
        }
    }

    public void SetViewPos(Vector2 pos)
    {
        // Only x and y are replaced, so the camera keeps its z depth.
        Vector3 camPos = _camera.transform.position;
        camPos.x = pos.x;
        camPos.y = pos.y;
        _camera.transform.position = camPos;
    }

    public void SetCameraPPM(float ppm)
    {
        _camera.CameraSettings.orthographicPixelsPerMeter = ppm;
    }

    public void Clear()
    {
        DFE.instance.ResetGame();
        leftHero.id = -1;
        rightHero.id = -1;
        leftTroops.Clear();
        rightTroops.Clear();
    }

    public void PrepareGame()
    {
        DFE.instance.gameTime = 6; // Skip 3s GetReady
        DFE.instance.ClearSyncData();

        // Add 2 fake players (left: 1, right: 2)
        PlayerSyncData pd1 = PlayerSyncData.Obtain();
        pd1.currentHero = leftHero.id;
        pd1.heroLv = leftHero.level;
        pd1.heroSkillLv = leftHero.skillLV;

        // Not attacking
        pd1.skillTimes = int.MaxValue;
        // Position 1 is what HealHero, ClearHeroState and DoHeroSkill look up for the left side,
        // and position 2 is used for the right.
        pd1.SetPos(1, true, 1);
        // SpawTroops finds this player by the literal ids 11 and 12, so these values must stay in
        // step with it.
        pd1.playerUserId = 11;
        pd1.InitTroopSkillSwitch();
        
        
        DFE.instance.playerSyncDataDic[pd1.playerUserId] = pd1;

        PlayerSyncData pd2 = PlayerSyncData.Obtain();
        pd2.currentHero = rightHero.id;
        pd2.heroLv = rightHero.level;
        pd2.heroSkillLv = rightHero.skillLV;

        // Not attacking
        pd2.skillTimes = int.MaxValue;
        pd2.SetPos(2, true, 1);
        pd2.playerUserId = 12;
        pd2.InitTroopSkillSwitch();
        
        
        DFE.instance.playerSyncDataDic[pd2.playerUserId] = pd2;

        // Start game
        DFE.instance.StartGame(-100, 0, 3);

        // Add hero boss
        if (EnetityInfo.IsHero(leftHero.id))
        {
            var heroBOSS = DFE.instance.CreateUnit(pd1, 0, pd1.currentHero);
            heroBOSS.SetInitPosition(leftHeroPos.x, leftHeroPos.y);
        }

        if (EnetityInfo.IsHero(rightHero.id))
        {
            var heroBOSS = DFE.instance.CreateUnit(pd2, 0, pd2.currentHero);
            heroBOSS.SetInitPosition(rightHeroPos.x, rightHeroPos.y);
        }

        SpawTroops(true, leftTroops);
        SpawTroops(false, rightTroops);
    }

    private void SpawTroops(bool isLeft, List<int> troopList)
    {
        // Relies on PrepareGame having registered users 11 and 12 in playerSyncDataDic, so it must
        // run after PrepareGame.
        var playerData = isLeft ? DFE.instance.GetPlayerSyncData(11) : DFE.instance.GetPlayerSyncData(12);
        var troopPos = isLeft ? leftTroopPos : rightTroopPos;

        foreach(var troopID in troopList)
        {
            var troop = DFE.instance.CreateUnit(playerData, 0, troopID);
            // Random sep(-0.5,0.5)
            float posX = troopPos.x + Random.Range(-0.5f, 0.5f);
            float posY = troopPos.y + Random.Range(-0.5f, 0.5f);
            troop.SetInitPosition(posX, posY);
        }
    }

    public void KillTroops()
    {
        // Heroes survive and the local troop lists are untouched, so RespawnTroops can recreate
        // the same troops.
        DFE.instance.RemoveTroopsWithoutHero();
    }

    public void RespawnTroops()
    {
        SpawTroops(true, leftTroops);
        SpawTroops(false, rightTroops);
    }

    public void HealHero(bool isLeft, float hp)
    {
        // Expects PrepareGame to have registered players at positions 1 and 2. Only the boss is
        // null-checked.
        Troop hero = isLeft? DFE.instance.GetPlayerSyncDataByPos(1).boss : DFE.instance.GetPlayerSyncDataByPos(2).boss;
        if(hero != null)
        {
            // Clamps to maxHp: a request of 10000 on a hero with maxHp 850 sets hp to 850. willHp
            // is kept equal to hp.
            float curHp = hp > hero.maxHp ? hero.maxHp : hp;
            hero.hp = curHp;
            hero.willHp = hero.hp;
        }
    }

    public void ClearHeroState(bool isLeft)
    {
        Troop hero = isLeft ? DFE.instance.GetPlayerSyncDataByPos(1).boss : DFE.instance.GetPlayerSyncDataByPos(2).boss;
        if(hero != null)
        {
            hero.ClearTroopComponent();
        }
    }

    public void DoHeroSkill(bool isLeft)
    {
        Troop hero = isLeft ? DFE.instance.GetPlayerSyncDataByPos(1).boss : DFE.instance.GetPlayerSyncDataByPos(2).boss;
        HeroActiveSkillHelper.DoActiveSkill(hero);
    }
}
