/*
 * Shows one confirmation popup for buying a product or paying for an action, and sends the
 * matching server request when OK is pressed. Init looks the product up to get its display name
 * and currency tag, while Init2 takes them from the caller. Both go through PopUp, which opens the
 * popup, calls SetInfo and stores the completion and charge callbacks on the instance. SetInfo
 * unpacks per-product context into fields such as the hero, explore and halo ids, iParam, sParam
 * and the input text, and Purchase and the per-product actions read those fields later. Purchase
 * first checks that the player can afford the price tag, then dispatches on productId.
 */
using System;
using UnityEngine;

public class PurchaseWin : MonoBehaviour
{
	public UILabel title_txt;
	public UILabel info_txt;
	public UIInput input_txt;
	public UIButton random_btn;
	public UIButton btn_ok;
	public UIButton btn_close;
	/// <summary>
	/// Shown only for chip-priced products when owned chips fall short and general chips exist; its
	/// onChange re-runs SetChipInfo.
	/// </summary>
	public UIToggle toggle_general;
	public UILabel txt_general;
	/// <summary>
	/// Right-hand cost column built by SetChipInfo; SetInfo clears it on every open.
	/// </summary>
	public UILabel chip_txt;

	/// <summary>
	/// Selects both the setup branch in SetInfo and the action that Purchase runs.
	/// </summary>
	public int productId;
	string productName;
	/// <summary>
	/// Currency tag such as "(c)", "(g)", "(stone)" or "(chip)"; it is shown inside the cost text,
	/// and Purchase compares it to pick which affordability check to run.
	/// </summary>
	string pricetype;
	int priceInt;
	/// <summary>
	/// Chips already owned for heroId; set only for products 1000 and 2000, and compared with
	/// priceInt in SetChipInfo and Purchase.
	/// </summary>
	int ownInt;
	int heroId;
	/// <summary>
	/// General chip count read in SetInfo for chip prices; SetChipInfo spends from it while the
	/// toggle is on.
	/// </summary>
	int generalChip;
	int haloID;
	int haloRepairValue;
	int exploreId = 0;
	/// <summary>
	/// Crystals still owed after chips, general chips and crystal stones are counted; SetChipInfo
	/// computes it and Purchase checks it.
	/// </summary>
	int chip_crystal;
	string equipPos;
	int productNum;
	/// <summary>
	/// Generic values taken from param, used by the chest, glyph upgrade, formation rename and
	/// friend remark actions.
	/// </summary>
	int iParam = 0;
	string sParam = null;

	System.Action onPurchaseComplete;
	System.Action onGotoCharge;

	/// <summary>
	/// Hooks the buttons once; flipping the general chip toggle recomputes the displayed chip
	/// breakdown.
	/// </summary>
	void Awake()
	{
		btn_ok.onClick.Add(new EventDelegate(Purchase));
		btn_close.onClick.Add(new EventDelegate(Close));
		toggle_general.onChange.Add(new EventDelegate(SetChipInfo));
	}

	public void OnEnter()
	{

	}

	/// <summary>
	/// Skips the shop lookup; the currency string becomes PopUp's pricetype, and param must have
	/// the type SetInfo expects for productId.
	/// </summary>
	public static void Init2(int productId, string itemname ,string currency,int price, object param = null ,System.Action onComplete = null , System.Action onGotoCharge = null)
	{
		PopUp(productId, currency ,itemname, price ,onComplete , onGotoCharge, param);
	}

	/// <summary>
	/// Troops, heroes and hero skins are named from their entity; other products use the card key,
	/// formatted with the value when the value is non-zero. The price comes from the product's
	/// currency, except "afriend", which is charged in gold through GetAFriendPrice. A category
	/// other than crystal, gold or stone leaves an empty tag and a price of 0.
	/// </summary>
	public static void Init(int productId, System.Action onComplete = null, string currency = null, System.Action onGotoCharge = null)
	{
		ShopProductInfo product = Grid.GetProduct(productId);

		string itemname;
		if (product.type == "troop" || product.type == "hero")
		{
			itemname = Localization.Get((string)Grid.GetEnetityInfoByID(product.value).name);
		}
		else if(product.type == "heroskin")
		{
			itemname = Localization.Get((string)Grid.GetEnetityInfoByID(product.value).name) + " - " + Localization.Get("skin");
		}
		else if (product.value == 0)
		{
			itemname = Localization.Get(product.card);
		}
		else
		{
			itemname = Localization.Format(product.card, product.value);
		}
			
		string pricetype = string.Empty;
		int price = 0;
		CurrencyData cost = product.currency;
		if (product.type == "afriend")
		{
			pricetype = "(g)";
			price = product.GetAFriendPrice();
		}
		else if (cost.category == CurrencyData.Type.crystal)
		{
			pricetype = "(c)";
			price = cost.num;
		}
		else if (cost.category == CurrencyData.Type.gold)
		{
			pricetype = "(g)";
			price = cost.num;
		}
        else if (cost.category == CurrencyData.Type.stone)
        {
            pricetype = "(stone)";
            price = cost.num;
        }
		PopUp(productId, pricetype, itemname, price, onComplete, onGotoCharge);
	}

    static System.Action ajx;
	/// <summary>
	/// Does nothing if the popup cannot be opened. The callbacks are stored after SetInfo and
	/// replace whatever an earlier use of the popup left there.
	/// </summary>
	private static void PopUp(int productId, string pricetype, string itemname, int price, System.Action onComplete, System.Action onGotoCharge, object param = null)
	{
		GameObject pop = MyPage.RootPopUp("PurchaseWin");
		if(pop != null)
		{
			PurchaseWin purchase = pop.GetComponent<PurchaseWin>();
			purchase.SetInfo(productId, pricetype, itemname, price, param);
			purchase.onPurchaseComplete = onComplete;
			purchase.onGotoCharge = onGotoCharge;
		}
	}

	/// <summary>
	/// Each cast of param assumes the caller passed the matching type, so a missing or wrong param
	/// throws; for example, product 100000 with a null param fails on (int)null.
	/// </summary>
	public void SetInfo(int pid, string pricetype, string itemname, int price, object param)
	{
		info_txt.alignment = NGUIText.Alignment.Center;
		chip_txt.text = string.Empty;

		this.productId = pid;
		this.productName = itemname;
		this.pricetype = pricetype;
		this.priceInt = price;

        if (this.productId == 100000)
        {
            iParam = (int)param;
        }
        else if (this.productId == 1000 || this.productId == 2000)
        {
            // For these products param is a hero id; ownInt becomes that hero's chip count, or 0
            // if the hero is not in heroList.
            this.heroId = (int)param;
            if (Singleton<PlayerData>.Instance.heroList.ContainsKey(heroId))
            {
                this.ownInt = Singleton<PlayerData>.Instance.heroList[heroId].chip;
            }
            else
            {
                this.ownInt = 0;
            }
        }
        else if (this.productId == 100006)
        {
            //-- do nothing
        }
        else if (this.productId == 12)
        {
            exploreId = (int)param;
        }
        else if (this.productId == 100008)
        {
            // EquipPos carries both the hero and the slot that UnlockEquipPos sends later.
            EquipPos ep = (EquipPos)param;
            heroId = ep.heroId;
            equipPos = ep.pos;
        }
        else if (this.productId == 100011)
        {
            int haloRate = Grid.GetGameConfig("halo-repair-price", 50);
            haloID = (int)param;
            // The repair amount is the price divided by the configured rate, then rounded: a price
            // of 120 at a rate of 50 gives 2.4, which rounds to 2.
            haloRepairValue = Mathf.RoundToInt((float)price / haloRate);
        }
        else if (this.productId == 100013)
        {
            // Product 100013 expects an object array holding an int and a string; the string
            // becomes the prefilled input.
            iParam = (int)((object[])param)[0];
            sParam = (string)((object[])param)[1];
        }
        else if (this.productId == 100014)
        {
            iParam = (int)param;
        }
        else if (this.productId == 100015)
        {
            iParam = (int)param;
        }

        // The toggle starts hidden on every open, so useGeneral stays false unless the chip branch
        // below shows it again.
        toggle_general.gameObject.SetActive(false);
        // The input appears only for products whose actions read input_txt.
        input_txt.gameObject.SetActive(productId == 100010 || productId == 100013 || productId == 11 || productId == 100003 || productId == 8 || productId == 100015);
		// A forced rename prefills a random name and hides the close button, so the popup can only
		// be left by submitting.
		if (productId == 100010 && Singleton<PlayerData>.Instance.needRename)
		{
			title_txt.text = Localization.Get("type-a-name");
			info_txt.text = string.Empty;
            if (BuildSettings.instance.IsChinese)
            {
                input_txt.value = GenName.Gen();
            }
            else
            {
                // One character with a code from 97 to 121, followed by an 8-digit number;
                // Random.Range with int bounds never returns the upper bound.
                input_txt.value = Convert.ToChar(UnityEngine.Random.Range(97, 122)) + UnityEngine.Random.Range(10000000, 99999999).ToString();
            }
			btn_close.gameObject.SetActive(false);
            random_btn.gameObject.SetActive(true);
		}
		else
		{
            random_btn.gameObject.SetActive(false);
			title_txt.text = productName;
			// The toggle is offered, and pre-checked, only when owned chips fall short and the
			// player has general chips.
			if (pricetype == "(chip)")
			{
				generalChip = Singleton<PlayerData>.Instance.GetItemNum(ItemID.GeneralChip);
				if (priceInt > ownInt && generalChip > 0)
				{
					txt_general.text = Localization.Format("use-general-chip", generalChip);
					toggle_general.gameObject.SetActive(true);
					toggle_general.value = true;
				}
				SetChipInfo();
			}
			else if (this.productId == 100015 || this.productId == 100013)
			{
				info_txt.text = string.Empty;
			}
			else if (this.productId == 100004)		// guild signet
			{
				// The displayed cost is the price times signet_crystal_rate, truncated; priceInt
				// stays unscaled and is what GuildSignet sends.
				float rate = Grid.GetGameConfig("signet_crystal_rate");
				info_txt.text = Localization.Format("purchase-cost", pricetype + (int)(priceInt * rate));
			}
            else if (pricetype == "(stone)")
            {
                int stoneNum = Singleton<PlayerData>.Instance.GetItemNum(ItemID.CrystalStone);
                // Stones are counted first: with 50 stones and a price of 80 the text shows 50
                // stones plus 30 crystals; with no stones the whole price is shown in crystals.
                if (stoneNum > 0)
                {
                    if (stoneNum >= priceInt)
                    {
                        info_txt.text = Localization.Format("purchase-cost", string.Format("(stone){0}", priceInt));
                    }
                    else
                    {
                        int diff = priceInt - stoneNum;
                        info_txt.text = Localization.Format("purchase-cost", string.Format("(stone){0}+(c){1}", stoneNum, diff));
                    }
                }
                else
                {
                    info_txt.text = Localization.Format("purchase-cost", "(c)" + priceInt);
                }
            }
            else
            {
                info_txt.text = Localization.Format("purchase-cost", pricetype + priceInt);
            }
			// Each input product sets its own hint, character limit and starting text; any other
			// product only clears the value.
			if (productId == 11)
			{
				input_txt.defaultText = Localization.Get("type-clan-name");
				input_txt.characterLimit = GlobalConfig.CLAN_NAME_LEN_LIMIT;
				input_txt.value = string.Empty;
			}
			else if (productId == 100010)
			{
				input_txt.defaultText = string.Empty;
				input_txt.characterLimit = 10;
				input_txt.value = Singleton<PlayerData>.Instance.nickname;
			}
			else if (productId == 100003)
			{
				input_txt.defaultText = string.Empty;
				input_txt.characterLimit = 16;
				input_txt.value = Singleton<GuildData>.Instance.name;
			}
			else if (productId == 8)
			{
				input_txt.defaultText = string.Empty;
				input_txt.value = string.Empty;
				input_txt.characterLimit = 50;
			}
			else if (productId == 100013)
			{
				input_txt.defaultText = Localization.Get("change-formation-default-word");
				input_txt.characterLimit = 10;
				input_txt.value = sParam;
			}
			else if (productId == 100015)
			{
				input_txt.defaultText = string.Empty;
				input_txt.value = string.Empty;
				input_txt.characterLimit = 16;
			}
            else
            {
                input_txt.value = string.Empty;
            }
			
			// Shows the close button again in case a forced-rename open hid it earlier.
			btn_close.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Example: need 10, own 4, and 4 general chips with the toggle on leave 2 missing. At a rate
	/// of 5 that is 10 crystals, and with 3 stones the last line shows 3 stones plus 7 crystals, so
	/// chip_crystal ends at 7.
	/// </summary>
	void SetChipInfo()
	{
		// Reset on every run so that Purchase sees 0 when owned chips cover the price.
		chip_crystal = 0;
		string info = string.Empty;
		string chip = string.Empty;
		int need = priceInt;
		if (need > ownInt)
		{
			info_txt.alignment = NGUIText.Alignment.Left;
			info = Localization.Get("hero-chip-need");
			chip = "(chip)" + need.ToString();
			info += "\n" + Localization.Get("hero-chip-own");
			chip += "\n(chip)" + ownInt;

			int diff = need - ownInt;
			if (toggle_general.value)
			{
				int cost = 0;
				// General chips cover at most the shortfall: with a diff of 6 and 4 general chips,
				// cost is 4 and diff drops to 2.
				if (diff > generalChip)
				{
					diff -= generalChip;
					cost = generalChip;
				}
				else
				{
					cost = diff;
					diff = 0;
				}

				chip += "+(chip2)" + cost;
			}
			
			if (diff > 0)
			{
				float rate = Grid.GetGameConfig("herochip_crystal_rate");
				// The cast truncates, so a diff of 3 at a rate of 1.5 gives 4 crystals.
				chip_crystal = (int)(diff * rate);
				info += "\n" + Localization.Format("hero-chip-crystal", diff);

                int stoneNum = Singleton<PlayerData>.Instance.GetItemNum(ItemID.CrystalStone);
                if (stoneNum > 0)
                {
                    if (stoneNum >= chip_crystal)
                    {
                        chip += "\n(stone)" + chip_crystal;
                    }
                    else
                    {
                        chip_crystal -= stoneNum;
                        chip += string.Format("\n(stone){0}+(c){1}", stoneNum, chip_crystal);
                    }
                }
                else
                {
                    chip += "\n(c)" + chip_crystal;
                }
			}
		}
		else
		{
			// When owned chips are enough, the popup shows only the plain cost line and an empty
			// chip column.
			info = Localization.Format("purchase-cost", pricetype + need);
		}

		info_txt.text = info;
		chip_txt.text = chip;
	}

    /// <summary>
    /// Builds a new candidate name in the same way as the forced-rename branch of SetInfo.
    /// </summary>
    public void OnClickRandom()
    {
        if (BuildSettings.instance.IsChinese)
        {
            input_txt.value = GenName.Gen();
        }
        else
        {
            input_txt.value = Convert.ToChar(UnityEngine.Random.Range(97, 122)) + UnityEngine.Random.Range(10000000, 99999999).ToString();
        }
    }

	/// <summary>
	/// A failed check shakes the cost text and raises an alert leading to the charge or exchange
	/// page; the popup stays open until that alert is confirmed.
	/// </summary>
	void Purchase()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");

        // Crystal stones count toward both crystal and stone prices.
        int stoneNum = Singleton<PlayerData>.Instance.GetItemNum(ItemID.CrystalStone);

		// A forced rename costs nothing, so it skips every currency check.
		if (productId == 100010 && Singleton<PlayerData>.Instance.needRename)
		{
			//-- do nothing
		}
        else if (pricetype == "(stone)")
        {
            // Example: a price of 100 with 30 stones leaves 70 to pay, which fails if the player
            // has 60 crystals.
            if (priceInt - stoneNum > Singleton<PlayerData>.Instance.crystal)
            {
                Warning();
                GotoCharge();
                return;
            }
        }
        else if (pricetype == "(c)")
		{
            if (priceInt - stoneNum > Singleton<PlayerData>.Instance.crystal)
			{
				Warning();
				GotoCharge();
				return;
			}
		}
		else if (pricetype == "(g)")
		{
			if (priceInt > Singleton<PlayerData>.Instance.gold)
			{
				Warning();
				GotoExchange();
				return;				
			}
		}
		else if (pricetype == "(chip)")
		{
			// Crystals are checked only when owned chips fall short; unlike the other failures,
			// this branch closes the popup straight away.
			if (priceInt > ownInt)
			{
				if (Singleton<PlayerData>.Instance.crystal + stoneNum >= chip_crystal)
				{
					//-- do nothing
				}
				else
				{
					Alert.Init(Localization.Get("not-enough-crystal"), delegate
					{
						Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_CHARGE);
					});
					Close();
					return;
				}
			}
		}

		if (productId == 100010)
		{
			Rename();
		}
		else if (productId == 11)
		{
			CreateClan();
		}
		else if (productId == 100001)
		{
			UnlockGlyphsSeat();
		}
		else if (productId == 100012)
		{
			UnloadFormation();
		}
		else if (productId == 100014)
		{
			UpgradeGlyphsOnSeat();
		}
		else if (productId == 15)
		{
			GlyphsPage();
		}
		else if (productId == 12)
		{
			Explore();
		}
		else if (productId == 100003)
		{
			GuildRename();
		}
		else if (productId == 100013)
		{
			FormationRename();
		}
		else if (productId == 8)
		{
			Speaker();
		}
		else if (productId == 100004)
		{
			GuildSignet();
		}
		else if (productId == 100005)
		{
			DailyChip();
		}
		else if (productId == 100006)
		{
            Challenge();
		}
        else if (productId == 1000)
        {
            CompoundHero();
        }
        else if (productId == 2000)
        {
            UpgradeHeroSkill();
        }
        else if (productId == 100008)
        {
            UnlockEquipPos();
        }
        else if (productId == 100011)
        {
            RepairHalo(haloID, haloRepairValue);
        }
        else if (productId == 100000)
        {
            OpenChest();
        }
        else if (productId == 100015)
        {
            FriendRemark();
        }
		else
		{
			// Any productId without a dedicated action reaches this generic request, which also
			// sends the price tag.
			WebSocketClient.instance.Purchase(productId, pricetype, delegate(bool s) 
			{
				if (s)
				{
					Close();

					if (onPurchaseComplete != null)
					{
						onPurchaseComplete();
					}

					return true;
				}

				return false;
			});
		}
	}

	/// <summary>
	/// The popup closes and onGotoCharge runs only when the player confirms the alert.
	/// </summary>
	void GotoCharge()
	{
		Alert.Init(Localization.Get("not-enough-crystal"), delegate
		{
			Close();
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_CHARGE);
			if (onGotoCharge != null)
			{
				onGotoCharge();
			}
		});
	}

	/// <summary>
	/// On a gold shortfall it opens the exchange page and still raises onGotoCharge.
	/// </summary>
	void GotoExchange()
	{
		Alert.Init(Localization.Get("not-enough-gold"), delegate
		{
			Close();
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_EXCHANGE);
			if (onGotoCharge != null)
			{
				onGotoCharge();
			}
		});
	}

	/// <summary>
	/// The toggle must be visible as well as checked, so a value left on from an earlier chip
	/// purchase is ignored where SetInfo kept the toggle hidden.
	/// </summary>
	bool useGeneral
	{
		get { return toggle_general.gameObject.activeSelf && toggle_general.value; }
	}

    void CompoundHero()
    {
        // Tells the server whether to spend general chips; on success the popup closes before
        // onPurchaseComplete runs.
        WebSocketClient.instance.CompoundHero(heroId, useGeneral, delegate(bool s)
        {
            if (s)
            {
                Close();
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }

                return true;
            }

            return false;
        });
    }

    void UpgradeHeroSkill()
    {
        WebSocketClient.instance.HeroSkillUpgrade(heroId, useGeneral, delegate(bool s)
        {
            if (s)
            {
                Close();
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }

                return true;
            }

            return false;
        });
    }

    void UnlockEquipPos()
    {
        WebSocketClient.instance.EquipPos(heroId, equipPos, delegate(bool b)
        {
            if (b)
            {
                Close();
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }

                return true;
            }

            return false;
        });
    }

    void OpenChest()
    {
        WebSocketClient.instance.OpenChestByCrystal(iParam, delegate(bool s)
        {
            if (s)
            {
                Close();
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }

                return true;
            }

            return false;
        });
    }

    /// <summary>
    /// On success the callback runs before the popup closes, the reverse order from hero
    /// compounding.
    /// </summary>
    void FriendRemark()
    {
        WebSocketClient.instance.FriendRemark(iParam, input_txt.value, delegate (bool s)
        {
            if (s)
            {
                if (onPurchaseComplete != null)
                {
                    onPurchaseComplete();
                }
                Close();

                return true;
            }

            return false;
        });
    }

	void CreateClan()
	{
		// The clan name is trimmed, and cleaned only if suspected BBCode is found, before it is
		// sent.
		string content = input_txt.value.Trim();
		if (MyUtils.CheckBBCode(content))
		{
			content = MyUtils.ClearSuspectedBBCode(content);
		}
		WebSocketClient.instance.GuildCreate(content, delegate(bool s)
		{
			if (s)
			{
				Close();
				if (onPurchaseComplete != null)
				{
					onPurchaseComplete();
				}
				return true;
			}
			return false;
		});
	}

	void UnlockGlyphsSeat()
	{
		// Takes the seat index from GlyphsSeat.selectIndex, not from any popup field, and
		// announces GLYPHS_SEAT on success.
		WebSocketClient.instance.GlyphsSeat(GlyphsSeat.selectIndex, delegate(bool s)
		{
			if (s)
			{
				Close();
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_SEAT);
				return true;
			}
			return false;
		});
	}

    void UpgradeGlyphsOnSeat()
    {
        WebSocketClient.instance.GlyphsUpgradeOnSeat(iParam, delegate(bool s)
        {
            if (s)
            {
                Close();
                return true;
            }
            return false;
        });
    }

	void GlyphsPage()
	{
	}

	void UnloadFormation()
	{
		// Passes the current formation count to UnlockFormation.
		WebSocketClient.instance.UnlockFormation(Singleton<PlayerData>.Instance.formation.Count, delegate(bool s)
		{
			if (s)
			{
				if (onPurchaseComplete != null)
				{
					onPurchaseComplete();
				}
				Close();
				return true;
			}
			return false;
		});
	}

	void Explore()
	{
		// exploreId comes from param for product 12; the second argument is always false.
		WebSocketClient.instance.Explore(exploreId, false ,delegate(bool s)
		{
			if (s)
			{
				Close();
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_EXPLORE);

				return true;
			}
			return false;
		});
	}

	/// <summary>
	/// Checks run before any request. An unchanged name only shakes the input, fewer than 3
	/// characters or a sensitive word shows a message, and fewer guild signets than priceInt raises
	/// an alert.
	/// </summary>
	void GuildRename()
	{
		string content = input_txt.value.Trim();
		if (content == Singleton<GuildData>.Instance.name)
		{
			MyUtils.Bob(input_txt.gameObject, false);
			return;
		}
		if (content.Length < 3)
		{
			info_txt.text = Localization.Get("type-des");
			Warning();
			return;
		}
		if (Utility.IsSensitiveWord(content))
		{
			info_txt.text = Localization.Get("sensitiveword");
			Warning();
			return;
		}
		if (Singleton<GuildData>.Instance.signet < priceInt)
		{
			Alert.Init(Localization.Get("guild-signet-not-enough"), null);
			return;
		}
		WebSocketClient.instance.GuildRename(content, delegate(bool s)
		{
			if (s)
			{
				if (onPurchaseComplete != null)
				{
					onPurchaseComplete();
				}
				Close();

				return true;
			}
		
			return false;
		});
	}

	void FormationRename()
	{
		// Both iParam and the prefilled text come from the object array passed to SetInfo.
		WebSocketClient.instance.RenameFormation(iParam, input_txt.value, delegate(bool s)
		{
			if (s)
			{
				if (onPurchaseComplete != null)
				{
					onPurchaseComplete();
				}
				Close();
				
				return true;
			}

			return false;
		});
	}

	/// <summary>
	/// Gets the same trimming and BBCode cleanup as clan creation, then needs at least 2 characters
	/// and no sensitive word.
	/// </summary>
	void Speaker()
	{
		string content = input_txt.value.Trim();
		if (MyUtils.CheckBBCode(content))
		{
			content = MyUtils.ClearSuspectedBBCode(content);
		}
		if (content.Length < 2)
		{
			info_txt.text = Localization.Get("type-des");
			Warning();
			return;
		}
		if (Utility.IsSensitiveWord(content))
		{
			info_txt.text = Localization.Get("sensitiveword");
			Warning();
			return;
		}
		WebSocketClient.instance.Speaker(content, delegate(bool s)
		{
			if (s)
			{
				Close();
				return true;
			}
			return false;
		});
	}

	void DailyChip()
	{
		WebSocketClient.instance.DailyChipRefresh(delegate(bool s)
		{
			if (s)
			{
				if (onPurchaseComplete != null)
				{
					onPurchaseComplete();
				}
				Close();

				return true;
			}
			return false;
		});
	}

	/// <summary>
	/// Makes no server request; the caller's onPurchaseComplete does the work, and then the popup
	/// closes.
	/// </summary>
	void Challenge()
	{
		if (onPurchaseComplete != null)
		{
			onPurchaseComplete();
		}
		Close();
	}

	void GuildSignet()
	{
        WebSocketClient.instance.GuildSignet(true, priceInt, delegate (bool s)
        {
            if (s)
            {
                Close();
                return true;
            }
            return false;
        });
    }

    void RepairHalo(int haloID, int value)
    {
        // Sends the repair amount derived in SetInfo, not the price.
        WebSocketClient.instance.RepairHalo(haloID, value, delegate (bool s)
        {
            if (s)
            {
                Close();
                return true;
            }
            return false;
        });
    }

	/// <summary>
	/// Checks run in this order: BBCode cleanup, unchanged name, at least 3 characters, sensitive
	/// words, and finally a rename item, which is not required when needRename is set. Each failure
	/// returns and leaves the popup open for another try.
	/// </summary>
	void Rename()
	{
		string content = input_txt.value.Trim();
		if (MyUtils.CheckBBCode(content))
		{
			content = MyUtils.ClearSuspectedBBCode(content);
		}
		if (content == Singleton<PlayerData>.Instance.nickname)
		{
			MyUtils.Bob(input_txt.gameObject, false);
			return;
		}
		if (content.Length < 3)
		{
			info_txt.text = Localization.Get("type-des");
			Warning();
			return;
		}
		if (Utility.IsSensitiveWord(content))
		{
			info_txt.text = Localization.Get("sensitiveword");
			Warning();
			return;
		}
		if (!Singleton<PlayerData>.Instance.needRename && Singleton<PlayerData>.Instance.GetItemNum(ItemID.Rename) < 1)
		{
			info_txt.text = Localization.Get("not-have-name-card");
			Warning();
			return;
		}
		WebSocketClient.instance.SetName(content, delegate(bool s)
		{
			if (s)
			{
				Close();
				if (onPurchaseComplete != null)
				{
					onPurchaseComplete();
				}
				return true;
			}
			return false;
		});
	}

	/// <summary>
	/// Shakes the cost text; callers that have a message set info_txt first.
	/// </summary>
	void Warning()
	{
		MyUtils.Bob(info_txt.gameObject, false);
	}

	void Close()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		// Removes the popup by its name.
		MyPage.RootPopDown("PurchaseWin");
	}
}
