/*
 * Shows a hero's painting, level or HR level, skills, equipment slots, frame style, and the
 * buttons to select, level up, unlock or buy the hero, on top of EntityInfoTab. RefreshInfo
 * rebuilds everything for one troop id from PlayerData and the config singletons, then calls
 * RefreshEquip and RefreshCustomPurchase. While enabled, it listens for hero and equipment
 * notifications, including USE_ITEM_IN_SUBVIEW from the equipment decompose and upgrade windows,
 * so the slots refresh after those actions. Upgrade and purchase clicks confirm through Alert or
 * PurchaseWin, send requests over WebSocketClient and refresh on success.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroInfoTab : EntityInfoTab
{

	public UILabel chip_txt;

    public UILabel progresss_txt;

	public UILabel upgrade_single_text;

    public UILabel lbl_level;

    public UISprite[] buff_sprites;

    public UILabel[] buff_des;

	public ActiveSkillCell skill_cell;

    public UITexture ui_texture;

    public UISprite progress_bar;

    public EquipPos[] equipPosList;

    public EquipmentBag equipment_bag;

    public UISprite[] hero_frames;

    public SkillPreviewWin skillPreviewWin;

	public HeroSkinWin heroSkinWin;

	public UIButton btn_crystal_purchase;

	private UILabel lbl_crystal_purchase;

	public UIButton btn_gold_purchase;

	private UILabel lbl_gold_purchase;

	public UIButton btn_upgrade_single;

    public UIButton btn_skin;

	public UIButton btn_preview;


	/// <summary>
	/// Holds the leveled entity built by GetEntityInfo; it is released before being replaced and
	/// again at the end of RefreshInfo.
	/// </summary>
	private EnetityInfo temp_ei;


	protected override void Awake()
	{
		base.Awake();

		SetExitCallback(OnExitView);
		this.btn_upgrade_single.onClick.Add(new EventDelegate(this.OnClickUpgrade));
        this.btn_skin.onClick.Add(new EventDelegate(this.OnClickSkin));
        this.btn_preview.onClick.Add(new EventDelegate(this.OnClickPreview));
        this.btn_gold_purchase.onClick.Add(new EventDelegate(this.OnClickGoldPurchase));
        this.btn_crystal_purchase.onClick.Add(new EventDelegate(this.OnClickCrystalPurchase));

        UIEventListener.Get(this.lbl_level.gameObject).onPress = OnHrPress;

        foreach (var pos in this.equipPosList)
        {
            pos.onClickEquip = this.ShowEquipmentBag;
        }

		// Each purchase button needs a child named Label_txt; if Find returns null, the
		// GetComponent call throws.
		this.lbl_crystal_purchase = this.btn_crystal_purchase.transform.Find("Label_txt").GetComponent<UILabel>();
		this.lbl_gold_purchase = this.btn_gold_purchase.transform.Find("Label_txt").GetComponent<UILabel>();
        // The skin window starts hidden and is opened only by OnClickSkin.
        this.heroSkinWin.gameObject.SetActive(false);
	}

    protected override EnetityInfo GetEntityInfo(int id)
    {
		// Heroes get an entity built at the owned level, or level 1 if not owned; any other id
		// falls back to the base class.
		if (EnetityInfo.IsHero(id))
		{
			int level = 1;
			if (Singleton<PlayerData>.Instance.heroList.ContainsKey(id))
			{
				level = Singleton<PlayerData>.Instance.heroList[id].level;
			}
			// Releasing the previous entity first keeps at most one leveled entity held by the
			// tab.
			if (temp_ei != null)
			{
				temp_ei.Release();
			}
			temp_ei = Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(id, level);
			return temp_ei;
		}

		return base.GetEntityInfo(id);
    }
 
    /// <summary>
    /// Builds battle entity data with skill data at the owned level, or at level 1 if the hero is
    /// not owned.
    /// </summary>
    protected override EnetityInfo GetBattleEntityInfo(int id)
    {
        int level = 1;
        if (Singleton<PlayerData>.Instance.heroList.ContainsKey(id))
        {
            level = Singleton<PlayerData>.Instance.heroList[id].level;
        }
        return HeroSkillController.GetHeroEntityInfoWithSkillData(id, level);
    }

	public override void RefreshInfo(int troopID)
	{
		base.RefreshInfo(troopID);

        //show skin button
        btn_skin.gameObject.SetActive(HeroSkinConfig.GetPropertyByHeroId(troopID).Length > 0? true : false);

        var picPath = string.Format("Painting/pic_{0}.jpg", troopID);

        // Passes 9 as the cache level argument for the currently selected hero and 3 for any
        // other.
        var level = (troopID == Singleton<PlayerData>.Instance.currentHero) ? 9 : 3;
        
        ResourceCacheManager.Instance.CacheResAsync(picPath, level, ui_texture);


		EnetityInfo ei = GetEntityInfo(troopID);

        // An entry with level 0 still counts as not owned for hasHero, although its chip count and
        // HR level are shown.
        HeroInfo info = (!Singleton<PlayerData>.Instance.heroList.ContainsKey(troopID)) ? null : Singleton<PlayerData>.Instance.heroList[troopID];
		int lv = (info == null) ? 1 : info.level;
        int chip = (info == null) ? 0 : info.chip;
		bool hasHero = (info != null && info.level > 0);

        int hrLevel = (info == null)? 0 : info.hrLevel;

		// chip part    
        chip_txt.text = string.Format("(chip){0}", chip);


        // A positive HR level replaces the normal level display.
        if (hrLevel > 0)
        {
            lbl_level.text = Localization.Format("hr-display", hrLevel);
        }
        else
        {
		lbl_level.text = Localization.Format("lv-display", lv);
        }

		// skill info
		List<SkillInfo> skillList = Singleton<HeroSkillProperty>.Instance.GetHeroSkills(troopID);
		// Skill i fills buff_sprites[i] and buff_des[i], so both arrays need at least as many
		// entries as the hero has skills, and each skill needs a non-empty targetList.
		for (int i = 0; i < skillList.Count; i++)
		{
			SkillInfo skillInfo = skillList[i];
			buff_sprites[i].spriteName = string.Format("troop_{0}", skillInfo.targetList[0]);
			// A skill counts as active only when the hero is owned and lv has reached its
			// lockLevel; otherwise it is greyed out and names the unlocking level.
			if (skillInfo.lockLevel <= lv && info != null)
			{
				buff_sprites[i].color = Color.white;
                buff_des[i].text = string.Format("{0}", Singleton<HeroSkillProperty>.Instance.GetDescription(skillInfo, string.Empty));
			}
			else
			{
				buff_sprites[i].color = Color.grey;
				buff_des[i].text = string.Format("[666666]{0}\n({1})[-]", Singleton<HeroSkillProperty>.Instance.GetDescription(skillInfo, string.Empty), Localization.Format("activate-text", Localization.Format("lv-display", skillInfo.lockLevel)));
			}
		}

		if (hasHero)
		{
            int lvlimited = (int)Grid.GetGameConfig("hero_level_limit");

			btn_upgrade.gameObject.SetActive(false);
			// Below the configured limit, the button levels the hero up for gold. At the limit
			// with no HR level, it offers HR mode. Once the HR level is positive, it is hidden.
			// OnClickUpgrade follows the same split.
			if (lv < lvlimited)
			{
				btn_upgrade_single.gameObject.SetActive(true);
				upgrade_single_text.text = string.Format("(g){0}\n{1}", Grid.GetHeroUpgradeGold(lv), Localization.Get("upgrade"));
			}
            else if (hrLevel <= 0)
            {
                btn_upgrade_single.gameObject.SetActive(true);
                upgrade_single_text.text = string.Format("{0}", Localization.Get("hr-mode"));
            }
            else
            {
                btn_upgrade_single.gameObject.SetActive(false);
            } 

			if (Singleton<PlayerData>.Instance.currentHero == troopID)
			{
				this.btn_select.gameObject.SetActive(false);
			}
			else
			{
				this.btn_select.gameObject.SetActive(true);
				this.select_txt.text = Localization.Get("select-hero");
			}
		}
		else
		{
			this.btn_upgrade_single.gameObject.SetActive(false);
            // Overrides the earlier skin button setting: unowned heroes never show it.
            this.btn_skin.gameObject.SetActive(false);
			this.btn_select.gameObject.SetActive(false);

			btn_upgrade.gameObject.SetActive(true);
			this.progress_bar.gameObject.SetActive(false);
			this.progresss_txt.gameObject.SetActive(false);

			// Unowned heroes show the price as free when a hero card is held; otherwise they show
			// the entity's chip price.
			if (Singleton<PlayerData>.Instance.GetItemNum(ItemID.HeroCard) > 0)
			{
				this.upgrade_txt.text = string.Format("{0}\n{1}", Localization.Get("free"), Localization.Get("btn-buy"));
			}
			else
			{
				this.upgrade_txt.text = string.Format("(chip){0}\n{1}", ei.chip, Localization.Get("btn-buy"));
			}
		}

		// Released only after its last use above, because for heroes ei is this same object.
		if (temp_ei != null)
		{
			temp_ei.Release();
			temp_ei = null;
		}

        skill_cell.Init(troopID, troopID, -1);

        RefreshEquip();

        RefreshCustomPurchase();


        // A maxed skill level wins over a maxed hero level: skillLV at max gives frame 3 even if
        // the level is also max; a maxed level alone gives 2; anything else gives 1.
        int frameLV = 1;
        if (info == null)
        {
            frameLV = 1;
        }
        else if (info.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
        {
            frameLV = 3;
        }
        else if (info.level >= GlobalConfig.HERO_LEVEL_MAX)
        {
            frameLV = 2;
        }

        // hero_frames needs five entries: index 0 uses variant 2, indices 1 and 2 use variant 1,
        // and indices 3 and 4 use variant 3.
        this.hero_frames[0].spriteName = string.Format("hero_frame_middle_{0}_2", frameLV);
        this.hero_frames[1].spriteName = string.Format("hero_frame_middle_{0}_1", frameLV);
        this.hero_frames[2].spriteName = string.Format("hero_frame_middle_{0}_1", frameLV);
        this.hero_frames[3].spriteName = string.Format("hero_frame_middle_{0}_3", frameLV);
        this.hero_frames[4].spriteName = string.Format("hero_frame_middle_{0}_3", frameLV);
	}

    private void OnEnable()
    {
        // Every listener added here is removed in OnDisable; the three equipment-related ids share
        // OnEquipLoad, which only rebuilds the slots.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EQUIP_UNLOAD, OnEquipLoad);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EQUIP_LOAD, OnEquipLoad);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnEquipLoad);

        // The equipment bag is closed each time the tab is shown.
        this.equipment_bag.gameObject.SetActive(false);

        MyPage.RegisterSubview(MyUtils.FindUIRootNode(HUD.instance.transform, this.transform).name, "HeroInfoTab");
    }

    private void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EQUIP_LOAD, OnEquipLoad);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EQUIP_UNLOAD, OnEquipLoad);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnEquipLoad);
        MyPage.UnregisterSubview(MyUtils.FindUIRootNode(HUD.instance.transform, this.transform).name);
    }

    private void OnHeroInfoChanged(Notification no)
    {
        // Rebuilds the whole tab for the current id, then calls ShowTroopList(false) on the parent
        // page.
        RefreshInfo(crt_id);
        this.parent_page.ShowTroopList(false);
    }

    private void OnEquipLoad(Notification no)
    {
        RefreshEquip();
    }


	private void RefreshCustomPurchase()
	{
		// Owned heroes hide both purchase buttons. For other heroes, only the gold button can
		// appear, and only when the shop product has a currency.
		bool hasHero = Singleton<PlayerData>.Instance.HasHero(crt_id);

		List<Transform> btnList = new List<Transform>();

		if (hasHero)
		{
			btn_gold_purchase.gameObject.SetActive(false);
            btn_crystal_purchase.gameObject.SetActive(false);
		}
		else
		{
			// Requires a shop product listed under hero with value id crt_id.
			ShopProductInfo spInfo = Grid.GetProductWithValueID("hero", crt_id);

			CurrencyData gold = spInfo.currency;
			if (gold != null)
			{
				this.btn_gold_purchase.gameObject.SetActive(true);
				this.lbl_gold_purchase.text = string.Format("(g){0}\n{1}", gold.num, Localization.Get("btn-buy"));
				btnList.Add(btn_gold_purchase.transform);
			}
			else
			{
				this.btn_gold_purchase.gameObject.SetActive(false);
			}

            btn_crystal_purchase.gameObject.SetActive(false);
		}

		// Purchase buttons are laid out to the right of btn_select in 148-unit steps, starting one
		// step over when btn_select is visible: with it active, the gold button sits at
		// basePos+148; otherwise it sits at basePos.
		if (btnList.Count > 0)
		{
			Vector3 basePos = this.btn_select.transform.localPosition;
			Vector3 offset = new Vector3(148f, 0);
			int offsetCount = 0;

			if (this.btn_select.gameObject.activeSelf)
			{
				offsetCount += 1;
			}

			foreach (var t in btnList)
			{
				t.localPosition = basePos + offsetCount * offset;
				offsetCount += 1;
			}
		}
	}

  

    private void RefreshEquip()
    {
        bool heroExists = Singleton<PlayerData>.Instance.HasHero(crt_id);
        // Filled slots get their equipment; among empty slots, only the first in list order gets
        // true as Init's third argument. For unowned heroes, every slot gets null and false.
        if (heroExists)
        {
            bool assigned = false;
            var hero = Singleton<PlayerData>.Instance.heroList[crt_id];
            for (int i=0; i<this.equipPosList.Length; ++i)
            {
                var pos = this.equipPosList[i].pos;
                if (hero.equip.ContainsKey(pos))
                {
                    this.equipPosList[i].Init(this.CrtID, hero.equip[pos], false);
                }
                else
                {
                    this.equipPosList[i].Init(this.CrtID, null, !assigned);
                    assigned = true;
                }
            }
        }
        else
        {
            for (int i=0; i<this.equipPosList.Length; ++i)
            {
                this.equipPosList[i].Init(this.CrtID, null, false);
            }
        }
    }

    protected override void OnClickSelect()
    {
        int oldHero = Singleton<PlayerData>.Instance.currentHero;

        bool hasHero = Singleton<PlayerData>.Instance.HasHero(crt_id);
        if (hasHero)
        {
            // CHANGE_HERO is broadcast before the server request, so listeners receive it even if
            // the request then fails.
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.CHANGE_HERO);
            
            // oldHero is captured before the request so the parent page can be told which hero was
            // replaced.
            WebSocketClient.instance.ChooseHero(crt_id, (s) =>
                {
                    if (s)
                    {
                        parent_page.OnChangeHero(oldHero);
                        LobbyPage.instance.RefreshHeroIcon();
                        SoundManager.PlaySFX("Sounds/sfx/map_stage_detail");

                        // Marks tutorial 1101 finished if it is not already recorded.
                        if (!TutorialManager.Instance.IsTutorialFinished(1101))
                        {
                            TutorialManager.Instance.ForceRecordTutorialFinish(1101);
                        }

                        return true;
                    }
                    return false;
                });
        }
    }

    protected void OnClickSkin()
    {
        this.heroSkinWin.gameObject.SetActive(true);
        // Activated before RefreshInfo, so the window's Awake has run and its container exists.
        this.heroSkinWin.RefreshInfo(crt_id);
    }

    protected void OnClickPreview()
    {
        SoundManager.PlaySFX("Sounds/sfx/map_stage_detail");
        skillPreviewWin.gameObject.SetActive(true);
        skillPreviewWin.SetPreviewInfo(this.CrtID);
    }

	protected override void OnClickUpgrade()
	{
        SoundManager.PlaySFX("Sounds/sfx/decide");
		bool hasHero = Singleton<PlayerData>.Instance.HasHero(crt_id);
		if (hasHero)
		{
			HeroInfo info = Singleton<PlayerData>.Instance.heroList[crt_id];
            int lvlimited = (int)Grid.GetGameConfig("hero_level_limit");

            // At the level limit with no HR level, the request goes straight to the server without
            // a confirmation dialog.
            if (info.level >= lvlimited && info.hrLevel <= 0)
			{
				WebSocketClient.instance.HeroLevelUp(crt_id, (s) =>
					{
						if (s)
						{
							RefreshInfo(crt_id);
							return true;
						}
						return false;
					});
			}
			else if (Singleton<PlayerData>.Instance.HasHero(crt_id))
			{
				//hero level limited
				if (info.level >= Singleton<PlayerData>.Instance.lv)
				{
					// When the hero's level has reached the player's level, crystal is charged,
					// with crystal stones used first: a cost of 100 with 30 stones shows
					// (stone)30+(c)70, and with 150 stones shows (stone)100.
					var cost = Grid.GetHeroUpgradeCrystal(info.level);
                    var stoneNum = Singleton<PlayerData>.Instance.GetItemNum(ItemID.CrystalStone);
                    string str = string.Empty;
                    if (stoneNum > 0)
                    {
                        if (stoneNum >= cost)
                        {
                            str = string.Format("(stone){0}", cost);
                        }
                        else
                        {
                            str = string.Format("(stone){0}+(c){1}", stoneNum, cost - stoneNum);
                        }
                  }
					else
                  {
                        str = string.Format("(c){0}", cost);
                  }
					string message = string.Format("{0}", Localization.Format("hero-lv-over-player", str));

					Alert.Init(message, () =>
						{
							// stoneNum was read when the dialog opened; crystal is read at confirm
							// time, and the cost is recomputed from info.level.
							if (Singleton<PlayerData>.Instance.crystal + stoneNum >= Grid.GetHeroUpgradeCrystal(info.level))
							{
								WebSocketClient.instance.HeroLevelUp(crt_id, (s) =>
									{
										if (s)
										{
											RefreshInfo(crt_id);
											return true;
										}
										return false;
									});
							}
							else
							{
								Alert.Init(Localization.Get("not-enough-crystal"), () =>
									{
										Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_CHARGE);
									});
							}
						}, null, 0, null);
				}
				else if (IsUpgradeAffordable(crt_id))
				{
					//hero upgrade
					string message = string.Format("{0}", Localization.Format("purchase-cost", "(g)" + GetCost(crt_id)));

					// Gold path: the player confirms at the GetCost price; without enough gold,
					// the exchange screen is offered instead.
					Alert.Init(message, () =>
						{
							WebSocketClient.instance.HeroLevelUp(crt_id, (s) =>
								{
									if (s)
									{
										RefreshInfo(crt_id);
										return true;
									}
									return false;
								});
						}, null, 0, null);
				}
				else
				{
					Alert.Init(Localization.Get("not-enough-gold"), () =>
						{
							Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_EXCHANGE);
						});
				}
			}
			else
			{
				Alert.Init(Localization.Get("can-not-upgrade-hero"));
			}
		}
		else
		{

			EnetityInfo ei = Grid.GetEnetityInfoByID(crt_id);
			// For unowned heroes, a held hero card compounds the hero directly; otherwise
			// PurchaseWin opens with the chip price.
			if (Singleton<PlayerData>.Instance.GetItemNum(ItemID.HeroCard) > 0)
			{
				WebSocketClient.instance.CompoundHero(crt_id, false, (s) =>
					{
						if (s)
						{
							OnPurchaseFinished();
							return true;
						}
						return false;
					});
			}
			else
			{
				PurchaseWin.Init2(1000, 
				                 Localization.Get(ei.name, true), 
				                 "(chip)", 
				                 ei.chip, 
				                 this.crt_id, 
				                 new System.Action(this.OnPurchaseFinished), null);
			}
		}
	}


	protected void OnClickCrystalPurchase()
	{
        SoundManager.PlaySFX("Sounds/sfx/decide");
	}

	protected void OnClickGoldPurchase()
	{
        SoundManager.PlaySFX("Sounds/sfx/decide");
		ShopProductInfo spInfo = Grid.GetProductWithValueID("hero", this.crt_id);
				// Hands this hero's shop product id to PurchaseWin, with OnPurchaseFinished as the
				// completion callback.
				PurchaseWin.Init(spInfo.id, 
				                 new System.Action(this.OnPurchaseFinished), "(g)", null);
	}



    private void OnHrPress(GameObject go, bool pressed)
    {
        if (!Singleton<PlayerData>.Instance.HasHero(crt_id))
        {
            return;
        }
        
        // For owned heroes, pressing the level label opens an info popup when the HR level is
        // positive, and releasing it calls RootPopDown; unowned heroes get neither.
        if (pressed)
        {
            var heroInfo = Singleton<PlayerData>.Instance.heroList[this.crt_id];
            int hrLevel = heroInfo.hrLevel;
            if (hrLevel <= 0)
            {
                return;
            }

            int maxLevel = Grid.GetHrMaxLevel();

            
            string subject = Localization.Format("hr-display", hrLevel);
            string content = string.Empty;

			// At max HR level only the raw HR value is shown; below it, progress is shown against
			// the point requirement of the next HR level.
			if (hrLevel >= maxLevel)
			{
                content = string.Format("{0}:{1}", Localization.Get("EXP"), heroInfo.hr);
			}
			else
			{
                content = Localization.Format("hr-progress", heroInfo.hr, Grid.GetHrPoint(hrLevel + 1));				
			}

			content = string.Format("{0}\n{1}", content, Localization.Get("hr-description"));
			

            //pop up
            GameObject popupWin = MyPage.RootPopUp("ItemInfoWin");
        
            ItemInfoPopup iip = popupWin.GetComponent<ItemInfoPopup>();
            if (iip != null)
            {
				iip.Init(subject, content, lbl_level.transform.position, false);
            }
        }
        else
        {
            MyPage.RootPopDown("ItemInfoWin");
        }
    }

    public void ShowEquipmentBag(string pos)
    {
        this.equipment_bag.Initial(this.CrtID, pos);
    }

	/// <summary>
	/// True only for owned heroes whose level is below the player's level.
	/// </summary>
	public static bool UpgradeEnable(int troopID)
	{
		bool hasHero = Singleton<PlayerData>.Instance.HasHero(troopID);
		
		if (!hasHero)
		{
			return false;
		}
		
		HeroInfo info = Singleton<PlayerData>.Instance.heroList[troopID];
		
		return Singleton<PlayerData>.Instance.lv > info.level;
	}

	public static bool IsUpgradeAffordable(int troopID)
	{
		return Singleton<PlayerData>.Instance.gold >= GetCost(troopID);
	}

	/// <summary>
	/// Reads heroList directly, so the hero must be owned; the cost is the gold for its current
	/// level.
	/// </summary>
	public static int GetCost(int troopID)
	{
		HeroInfo info = Singleton<PlayerData>.Instance.heroList[troopID];
		return Grid.GetHeroUpgradeGold(info.level);
	}

    protected override void OnSuddenClose()
    {
        base.OnSuddenClose();
        OnExitView(null);
    }

    void OnExitView(GameObject go)
    {
        // Swapping in the black texture drops the reference to the loaded painting when the view
        // exits or closes suddenly.
        this.ui_texture.mainTexture = Texture2D.blackTexture;
    }
}
