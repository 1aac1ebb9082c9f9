/*
 * Shows the guild's settings: name, notice, join limit and upgrade progress, letting a permitted
 * player rename the guild, edit settings or upgrade it. Refresh loads GuildData into the fields,
 * applies the permission flags to each control and subscribes to signet changes. OnDisable
 * unsubscribes. When the player may change settings, OnDisable also sends the join limit and
 * notice to the server if they differ from GuildData. The join limit is capped at 2000 both on
 * submit and on save. The upgrade bar and button follow the guild's signet against the amount
 * needed for the next level.
 */
using UnityEngine;

public class ClanSettingWin : TabSubviewBase {

	public UILabel name_txt;

	public UILabel set_name_txt;

	public UIButton set_name_btn;

	public MyUIInput notice_input;

	public UIInput limit_txt;

	public UIButton upgrade_btn;

	public UISprite exp_bar;

	public UILabel exp_txt;
	
	int value;

	int join_limit;

	public UIButton btn_exit;

	/// <summary>
	/// Permission captured in Refresh; it controls both the limit field's collider and whether
	/// changes are saved on disable.
	/// </summary>
	bool enableChangeLimit;
	
	void Awake () {
		set_name_btn.onClick.Add (new EventDelegate (OnClickRename));
		limit_txt.onSubmit.Add (new EventDelegate (OnLimitSubmit));
		upgrade_btn.onClick.Add (new EventDelegate (OnClickUpgradeGuild));
		btn_exit.onClick.Add (new EventDelegate (OnClickExit));
	}

	void Start() {
		notice_input.defaultText = Localization.Get ("tap-to-type");
		MyUIInput myInput = notice_input as MyUIInput;
		if (myInput != null) {
			myInput.SetExcept("\n");
		}
	}

	void OnDisable() {
		Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.GUILD_SIGNET, OnSignetChanged);

		//退出时保存限制入团人数
		//限制必须是2000以下数据
		if (enableChangeLimit) {
			int limitInt = 0;
			// Text that does not parse as a number sends nothing; "2500" is saved as 2000, and a
			// value equal to the current joinLimit sends nothing.
			if (int.TryParse(limit_txt.value, out limitInt)) {
				if (limitInt > 2000) {
					limitInt = 2000;
				}
				
				if (limitInt != Singleton<GuildData>.Instance.joinLimit) {
					WebSocketClient.instance.GuildJoinLimit (limitInt);
				}
			}

			notice_input.CheckLegal();
			if (notice_input.value != Singleton<GuildData>.Instance.notice) {
				WebSocketClient.instance.GuildNotice (notice_input.value, (bool success) => {
					if (success) {
						return true;
					}
					return false;
				});
			}
		}
	}

	public override void Refresh() {
		name_txt.text = Singleton<GuildData>.Instance.name;

		set_name_txt.text = Localization.Get ("change-name");

		notice_input.value = Singleton<GuildData>.Instance.notice;

		value = Singleton<GuildData>.Instance.joinLimit;
		limit_txt.value = value.ToString();

		enableChangeLimit = Singleton<GuildData>.Instance.EnableChangeJoinType;

		set_name_btn.isEnabled = Singleton<GuildData>.Instance.EnableRename;
		notice_input.enabled = Singleton<GuildData>.Instance.EnableChangeNotice;
		//权限
		limit_txt.GetComponent<BoxCollider>().enabled = enableChangeLimit;

		RefreshExp ();
		// Called directly with null to set the button and bar once before listening for later
		// changes.
		OnSignetChanged (null);
		Singleton<NotificationCenter>.Instance.AddListener (NotificationID.GUILD_SIGNET, OnSignetChanged);
	}

	/// <summary>
	/// Capping keeps the field in line with what OnDisable would save; non-numeric text is replaced
	/// by the stored joinLimit.
	/// </summary>
	public void OnLimitSubmit() {
		int limitInt = 0;
		if (int.TryParse (limit_txt.value, out limitInt)) {
			if (limitInt > 2000) {
				limit_txt.value = "2000";
				limitInt = 2000;
			}
		} else {
			limit_txt.value = Singleton<GuildData>.Instance.joinLimit.ToString();
		}
	}

	public void OnClickRename() {
		SoundManager.PlaySFX ("Sounds/sfx/decide");

		Singleton<PlayerData>.Instance.CheckSafetyCode (() => {
			// Rename cost is the configured value times the guild level, e.g. a value of 50 at
			// level 3 costs 150.
			int cost = (int)Grid.GetGameConfig("guild_rename_signet") * Singleton<GuildData>.Instance.level;
			PurchaseWin.Init2 (100003, Localization.Get ("change-name"), "(sig)", cost, null, () => {
				name_txt.text = Singleton<GuildData>.Instance.name;
			});
		});
	}

	void OnClickExit() {
		SoundManager.PlaySFX ("Sounds/sfx/cancel");
		gameObject.SetActive (false);
	}

	void RefreshExp() {
		// At max level the bar is full; otherwise it shows signet over the amount needed at the
		// current level, e.g. 300 of 1200 fills a quarter.
		bool isMax = Singleton<GuildData>.Instance.level >= Grid.GuildLevelMax;
		if (isMax) {
			exp_txt.text = Localization.Get ("max-level");
			exp_bar.fillAmount = 1.0f;
		} else {
			int need_signet = Grid.GetGuildUpgradeSignet (Singleton<GuildData>.Instance.level);
			exp_txt.text = string.Format ("(sig){0}/{1}", Singleton<GuildData>.Instance.signet, need_signet);
			exp_bar.fillAmount = (float)(Singleton<GuildData>.Instance.signet) / need_signet;
		}
	}

	void OnSignetChanged(Notification no) {
		// The upgrade button needs both the upgrade permission and enough signet for the current
		// level.
		if (Singleton<GuildData>.Instance.EnableUpgradeGuild && Singleton<GuildData>.Instance.signet >= Grid.GetGuildUpgradeSignet(Singleton<GuildData>.Instance.level)) {
			upgrade_btn.isEnabled = true;
		} else {
			upgrade_btn.isEnabled = false;
		}
		RefreshExp ();
	}

	void OnClickUpgradeGuild() {
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		int cost = Grid.GetGuildUpgradeSignet (Singleton<GuildData>.Instance.level);
		Alert.Init (Localization.Format("purchase-cost", string.Format("(sig){0}", cost)), () => {
			// The callback returns true either way; the loot sound plays only on success.
			WebSocketClient.instance.GuildLevelup ((bool s) => {
				if (s) {
					SoundManager.PlaySFX ("Sounds/sfx/battle_loot");
				}
				return true;
			});
		});
	}
}
