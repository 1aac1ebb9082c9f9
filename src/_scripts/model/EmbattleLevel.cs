/*
 * Popup for the building currently selected in PlayerData.embattleData. Refresh reloads the model
 * and the building, then fills the title, info and icon. InitUpgradeInfo then picks one of two
 * modes. If this building is the one under construction, the button offers a speed-up and a bar
 * shows the remaining time. Otherwise it shows the upgrade cost and build time. Refresh runs on
 * enable, on EMBATTLE_BUILDER_CHANGE and after an upgrade or mine collection succeeds, and Update
 * keeps the speed-up timer moving.
 */
using UnityEngine;

public class EmbattleLevel : MonoBehaviour {

    public UILabel lblTitle;
    public UILabel lblInfo;
    public UISprite sprBuilding;

    public UISprite sprProgress;
    public UILabel lblProgress;

    public UIButton btn_upgrade_speedup;
    public UILabel lblUpgrade_cost;

    public UIButton btnClose;
    public UIButton btnCollect;

    EmbattlePveModel embattle;
    BuildingBase building;
    bool isBuilding;
    bool isSelfBuilding;

    void InitUpgradeInfo()
    {
        // isBuilding is true while any building has build time left; isSelfBuilding is true only
        // when the in-progress type equals this building's type.
        isBuilding = embattle.BuildLeft > 0;
        isSelfBuilding = embattle.BuildType == (ushort)building.buildingType;
        if (isSelfBuilding)
        {
            lblUpgrade_cost.text = Localization.Get("embatlle_upgrade_speedup");
            lblProgress.text = Localization.Format("embatlle_upgrade_lefttime", MyUtils.FormatTime(embattle._build.LeftTime));
            sprProgress.fillAmount = embattle._build.FillAmount();
            sprProgress.gameObject.SetActive(true);
        }
        else
        {
            lblUpgrade_cost.text = building.GetCost();
            lblProgress.text = building.GetBuildTime();
            sprProgress.gameObject.SetActive(false);
        }
    }

    void Refresh()
    {
        embattle = Singleton<PlayerData>.Instance.embattleData;
        building = Singleton<PlayerData>.Instance.embattleData.curBuilding;

        lblTitle.text = building.GetTitle();
        lblInfo.text = building.GetInfo();
        sprBuilding.spriteName = building.GetBackIcon();

        InitUpgradeInfo();
    }

    void OnEnable()
    {
        Refresh();
        // The collect button is offered only for mines.
        btnCollect.gameObject.SetActive(building.buildingType == BuildingType.BUILDING_TYPE_MINE);


        // Paired with the removal in OnDisable, so only a visible popup refreshes on builder
        // changes.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EMBATTLE_BUILDER_CHANGE, OnEmbattleLevelupFinish);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EMBATTLE_BUILDER_CHANGE, OnEmbattleLevelupFinish);
    }

    void OnEmbattleLevelupFinish(Notification no)
    {
        Refresh();
    }

    void Start()
    {
        // Start runs after the first OnEnable, so embattle and building are already set; the
        // handlers are added once here.
        btnClose.onClick.Add(new EventDelegate(OnClickClose));
        btn_upgrade_speedup.onClick.Add(new EventDelegate(OnClickUpgrade));
        btnCollect.onClick.Add(new EventDelegate(OnClickCollectMine));

        BuildingBase building = Singleton<PlayerData>.Instance.embattleData.curBuilding;
        lblTitle.text = building.GetTitle();
        sprBuilding.spriteName = building.GetBackIcon();

        embattle = Singleton<PlayerData>.Instance.embattleData;
        this.building = Singleton<PlayerData>.Instance.embattleData.curBuilding;
    }

    void Update()
    {
        // Rewritten every frame; in speed-up mode the remaining time and fill are recomputed too.
        lblInfo.text = building.GetInfo();
        if (isSelfBuilding)
        {
            InitUpgradeInfo();
        }
    }

    void OnClickCollectMine()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        WebSocketClient.instance.EmbattleCollectMine(s=>{
            if(s==true)
            {
                Refresh();
                MyPage.RootPopDown();
            }
            return true;
        });
    }

    void OnClickUpgrade()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The same button speeds up when this building is in progress and upgrades otherwise.
        if (isSelfBuilding)
        {
            DoSpeedup();
        }
        else
        {
            DoUpgrade();
        }
    }

    void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        this.gameObject.SetActive(false);
    }

    void DoUpgrade()
    {
        var embattle0 = Singleton<PlayerData>.Instance.embattleData;
        // Only one building can be under way at a time.
        if (isBuilding)
        {
            Alert.Init(Localization.Get("embattle_othter_is_building"));
            return;
        }

        // A non-hall building cannot exceed the hall's level: with the hall at level 3, a level-3
        // building would target level 4 and be refused.
        var level = this.building.Level + 1;
        if (this.building.buildingType != BuildingType.BUILDING_TYPE_HALL &&
            level > embattle0.hallLv)
        {
            Alert.Init(Localization.Get("embattle_level_limit_hall"));
            return;
        }

        // Past the configured level, CheckEmbattleData must pass; if it fails this returns without
        // an alert of its own.
        if (level > Grid.embatlle_no_embattle_max_level() && !embattle.CheckEmbattleData())
        {
            return;
        }

        embattle0.SendUpgradeCmd((ushort)this.building.buildingType, this.building.upgrade_cost, s =>
        {
            if (s)
            {
                Refresh();
            }
            return true;
        });
    }

    void DoSpeedup()
    {
        var embattle0 = Singleton<PlayerData>.Instance.embattleData;

        // The cost and the signet count are read when the dialog opens and compared only after the
        // player confirms.
        var speedCost = embattle0._build.SpeedupCost();
        int glorysignetNum = Singleton<PlayerData>.Instance.GetItemNum(ItemID.GLORYS_SIGNET);
        string msg = string.Format(Localization.Get("embattle_time_use_glorysignet") + "\n\n(medal){0}", speedCost);

        Alert.Init(msg, () =>
        {
            if (speedCost > glorysignetNum)
            {
                Alert.Init(Localization.Get("embattle_less_glorysignet"));
            }
            else
            {
                embattle0.DoSpeedup(speedCost, s =>
                {
                    if (s)
                    {
                        // On success only the upgrade section is redrawn.
                        InitUpgradeInfo();
                    }
                    return true;
                });
            }
        });
    }
}
