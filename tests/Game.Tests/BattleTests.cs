using UnityEngine;
using Xunit;

// An offline game of difficulty 1, reached from the title page as a player does.
public static class SingleGame
{
    static int netId = 100;

    public static IngamePage Start()
    {
        GameScene.ToLobby(); // the config tables come with the login
        StartPageRoot title = GameScene.ToTitle();
        Assert.True(GameScene.FramesUntil(() => title.btn_single_game.gameObject.activeInHierarchy));
        UICamera.Tap(title.btn_single_game.gameObject);
        GameScene.Frames(1);
        if (MyPage.HasPopup("RealnameWin")) UICamera.Tap(MyPage.root.currentPopup.GetComponent<RealnameWin>().btnClose.gameObject);
        UICamera.Tap(MyPage.root.currentPopup.transform.Find("mode1").gameObject);
        GameScene.Frames(2);
        return IngamePage.Instance;
    }

    // a troop of the left (player) or right (computer) side placed at x
    public static Troop Spawn(bool left, int troopId, float x)
    {
        Troop t = DFE.instance.CreateUnit(DFE.instance.GetPlayerSyncDataByPos(left ? 1 : 2), ++netId, troopId);
        t.x = x;
        t.y = 0;
        return t;
    }

    // back to the title page, as leaving a game does
    public static void Leave()
    {
        if (MyPage.root.currentPage.name != "StartPage") DFE.instance.LeaveGame(false);
    }

    public static void Until(System.Func<bool> cond, int frames = 600)
    {
        for (int i = 0; i < frames && !cond(); i++) GameScene.Frames(1);
        Assert.True(cond());
    }
}

public class BattleTests : System.IDisposable
{
    public void Dispose()
    {
        SingleGame.Leave();
        BuildSettings.instance.Channel = "elvivia"; // the host's build
    }

    [Fact]
    public void ASinglePlayerGameRunsFromTheTitlePageToItsResultAndBack()
    {
        BuildSettings.instance.Channel = "test"; // a test build gives offline games the hero skill
        IngamePage page = SingleGame.Start();
        Assert.Equal("IngamePage", MyPage.root.currentPage.name);
        Assert.True(DFE.instance.gameRunning);
        Assert.Equal(8, Object.FindObjectOfType<TerrainMgr>().transform.childCount); // the ground's pieces, loaded on TERRAIN_LOAD

        UICamera.Tap(page.btnz[2].gameObject);
        Assert.Equal(page.btnz[2].ID, PlayerSyncData.self.selectedId);
        SingleGame.Until(() => DFE.instance.teamA.Exists(t => t.troopId == page.btnz[2].ID));
        int deaths = 0;
        DFE.instance.onTroopDie += id => deaths++;
        UICamera.Tap(page.btn_skill.gameObject);
        Assert.Equal(SkillBtn.State.COOLDOWN, page.btn_skill.state);
        Assert.IsType<AnimState>(PlayerSyncData.self.boss.otherState);

        SingleGame.Until(() => page.resultShadow.gameObject.activeInHierarchy, 6000);
        Assert.True(deaths > 1);
        UICamera.Tap((DFE.instance.isWin ? page.gameWinResult : page.gameLoseResult).gameObject);
        Assert.Equal("StartPage", MyPage.root.currentPage.name);
    }

    [Fact]
    public void ATroopHitsForItsDamageLessArmourAndACriticalHitMultipliesIt()
    {
        SingleGame.Start();
        Troop a = SingleGame.Spawn(true, 1, 0f), light = SingleGame.Spawn(false, 2, 0.1f);
        a.critical = 0;
        SingleGame.Until(() => light.hp < light.maxHp);
        Assert.Equal(light.maxHp - (a.damage1 - light.armor), (float)light.hp);

        Troop heavy = SingleGame.Spawn(false, 3, 0.1f);
        light.die();
        a.critical = 1;
        SingleGame.Until(() => heavy.hp < heavy.maxHp);
        Assert.Equal(heavy.maxHp - (a.damage2 - heavy.armor) * Troop.criticalFactor, (float)heavy.hp, 3);
    }

    [Fact]
    public void AStunHoldsATroopUntilItEndsAndAWeakerStateCannotReplaceIt()
    {
        SingleGame.Start();
        Troop t = SingleGame.Spawn(false, 1, 3f);
        HeroActiveSkillHelper.SkillStun(t, 0.5f);
        var weaker = new PushedState();
        weaker.Init(t, Vector2.left, 1f, 1f);
        Assert.False(t.SwitchState(weaker));
        float x = t.x;
        GameScene.Frames(10);
        Assert.IsType<StunState>(t.otherState);
        Assert.Equal(x, t.x);
        GameScene.Frames(10);
        Assert.Null(t.otherState);
        GameScene.Frames(5);
        Assert.True(t.x < x);
    }

    [Fact]
    public void TheTimeSlowSkillSlowsTheEnemiesItReachesForItsTime()
    {
        SingleGame.Start();
        Troop hero = PlayerSyncData.self.boss;
        Troop enemy = SingleGame.Spawn(false, 1, hero.x + 0.3f), own = SingleGame.Spawn(true, 1, hero.x + 0.3f);
        enemy.hp = 10000;
        float speed = enemy.moveSpeed;
        HeroActiveSkillHelper.DoActiveSkill(hero);
        float x = hero.x;
        GameScene.Frames(10);
        Assert.Equal(x, hero.x);
        SingleGame.Until(() => enemy.moveSpeed != speed, 300);
        Assert.Equal(speed * 0.5f, enemy.moveSpeed, 4);
        Assert.Equal(speed, own.moveSpeed);
        SingleGame.Until(() => enemy.moveSpeed == speed, 300);
    }

    [Fact]
    public void TheJumpSkillLandsOnAnEnemyAndHitsItBeforeItsAttackEnds()
    {
        SingleGame.Start();
        Troop hero = PlayerSyncData.self.boss, enemy = SingleGame.Spawn(false, 4, hero.x + 1f);
        enemy.hp = enemy.maxHp = 5000;
        var jump = new JumpAttackState(); // skill 1010: one jump at evolution 1, its hit 0.65 s into the attack
        jump.Init(hero, new ActiveSkillInfo { damage = 70f, speed = 8f, area = 1.5f, range = 4f, evo_real_param = new CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat[] { 1f } }, 1);
        Assert.True(hero.SwitchState(jump));
        SingleGame.Until(() => enemy.hp < enemy.maxHp);
        Assert.Equal(5000f - 70f, (float)enemy.hp);
        enemy.die(-1);

        Troop foe = DFE.instance.GetPlayerSyncDataByPos(2).boss, own = SingleGame.Spawn(true, 4, foe.x - 3f); // the computer's hero jumps onto the player's troop
        own.hp = own.maxHp = 5000;
        jump = new JumpAttackState();
        jump.Init(foe, new ActiveSkillInfo { damage = 90f, speed = 8f, area = 1.5f, range = 4f, evo_real_param = new CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat[] { 1f } }, 1);
        Assert.True(foe.SwitchState(jump));
        SingleGame.Until(() => own.hp < own.maxHp);
        Assert.Equal(5000f - 90f, (float)own.hp);
        own.die(-1); // so that the next enemies walk toward the hero, not after it

        // four enemies one cell (area / 2) left, right, below and above an empty cell: the jump still lands among them
        Troop[] ring = new Troop[4];
        for (int i = 0; i < 4; i++)
        {
            ring[i] = SingleGame.Spawn(false, 4, hero.x + 2f + new[] { -0.75f, 0.75f, 0f, 0f }[i]);
            ring[i].y = new[] { 0f, 0f, -0.75f, 0.75f }[i];
            ring[i].hp = ring[i].maxHp = 5000;
        }
        jump = new JumpAttackState();
        jump.Init(hero, new ActiveSkillInfo { damage = 70f, speed = 8f, area = 1.5f, range = 4f, evo_real_param = new CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat[] { 1f } }, 1);
        Assert.True(hero.SwitchState(jump));
        SingleGame.Until(() => System.Array.Exists(ring, t => t.hp == 5000f - 70f)); // the jump's 70 on an enemy that nothing else has hit
    }

    [Fact]
    public void ADeadTroopLeavesItsTeamAndItsObjectServesTheNextTroop()
    {
        SingleGame.Start();
        Troop t = SingleGame.Spawn(true, 1, -3f);
        t.hurt(t.maxHp, false, DodgeState.Hit, 0, Troop.DamageType.Normal);
        Assert.False(t.isAlive);
        Assert.DoesNotContain(t, DFE.instance.teamA);
        GameScene.Frames(40);
        Assert.False(t.gameObject.activeSelf);
        Troop next = SingleGame.Spawn(false, 2, 3f);
        Assert.Same(t, next);
        Assert.True(next.isAlive && next.hp == next.maxHp && !next.isLeft);
    }

    [Fact]
    public void AtRoundUpTheComputerGetsItsIncomeAndItsStrategyPicksATroop()
    {
        SingleGame.Start();
        PlayerSyncData ai = DFE.instance.GetPlayerSyncDataByPos(2);
        ai.money = 5;
        SingleGameManager.instance.RoundUp(ai);
        Assert.Equal(5 + (int)ai.income, ai.money);
        Assert.Contains(ai.selectedId, GlobalConfig.DEFAULT_TROOP_SELECTED);

        var strategy = new NormalStrategy(new[] { 1, 3, 6 }); // costs 60, 80, 110
        ai.money = 100;
        strategy.OnRoundUp(ai);
        Assert.Equal(3, ai.selectedId);
        ai.money = 10;
        strategy.OnRoundUp(ai);
        Assert.Equal(1, ai.selectedId);
    }

    [Fact]
    public void ATroopButtonShowsItsCostRedWhenTheIncomeIsLessAndItsOwnSkillCooldown()
    {
        IngamePage page = SingleGame.Start();
        IngameTroopBtn btn = page.btnz[2], other = page.btnz[3];
        Assert.Equal("80", btn.cost_txt.text);
        Assert.Equal(Color.white, btn.cost_txt.color);
        PlayerSyncData.self.income = 79;
        GameScene.Frames(1);
        Assert.Equal(Color.red, btn.cost_txt.color);

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_SKILL_ADJUST_CD, PlayerSyncData.self.playerUserId, btn.ID, 1f);
        GameScene.Frames(1);
        Assert.InRange(btn.spr_cd.fillAmount, 0.9f, 1f);
        Assert.Equal(0f, other.spr_cd.fillAmount);
        GameScene.Frames(30);
        Assert.Equal(0f, btn.spr_cd.fillAmount);
    }

    [Fact]
    public void TheSkillButtonFiresWhenActiveCoolsDownAndRunsOutOfUses()
    {
        Assert.Equal(SkillBtn.State.DISABLE, SingleGame.Start().btn_skill.state); // a release build's offline game has none
        SingleGame.Leave();
        BuildSettings.instance.Channel = "test";
        SkillBtn btn = SingleGame.Start().btn_skill;
        PlayerSyncData.self.skillTimes = 2;
        UICamera.Tap(btn.gameObject);
        Assert.Equal(SkillBtn.State.COOLDOWN, btn.state);
        UICamera.Tap(btn.gameObject);
        Assert.Equal(1, PlayerSyncData.self.skillTimes);
        Assert.True(GameScene.FramesUntil(() => btn.state == SkillBtn.State.ACTIVE));
        UICamera.Tap(btn.gameObject);
        Assert.Equal(SkillBtn.State.INACTIVE, btn.state);
    }
}
