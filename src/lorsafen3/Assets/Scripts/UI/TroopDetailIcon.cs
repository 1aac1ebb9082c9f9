/*
 * Troop icon variant that adds an evolution-level label and a halo. Each base setter hides both
 * extras, so SetDetail must run afterwards to show the level. Both fields are optional and
 * null-checked. HasHeroSkillEffect is a separate static check on the current hero's skills.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// 兵种详情用icon 赞不写在SelectTroopIcon，方便之后替换类型 don't kill it
/// </summary>
public class TroopDetailIcon : TroopIcon {
    public UILabel lbl_evo_lv;
    public UISprite spr_halo;

    public override void SetTroopID(int id, bool enable, bool circleIcon = false) {
        base.SetTroopID(id, enable, circleIcon);
        HideDetail();

        // Enabled icons tint the extras white, disabled ones grey.
        if (enable) {
            if (lbl_evo_lv != null) {
                lbl_evo_lv.color = Color.white;
            }
            if (spr_halo != null) {
                spr_halo.color = Color.white;
            }
        } else {
            if (lbl_evo_lv != null) {
                lbl_evo_lv.color = Color.gray;
            }
            if (spr_halo != null) {
                spr_halo.color = Color.gray;
            }
        }
    }

    public override void SetHeroInfo(HeroInfo info) {
        base.SetHeroInfo(info);
        HideDetail();
    }

    public override void SetChipID(int id, bool circleIcon = false) {
        base.SetChipID(id, circleIcon);
        HideDetail();
    }

    private void HideDetail() {
        if (lbl_evo_lv != null) {
            lbl_evo_lv.gameObject.SetActive(false);
        }
        if (spr_halo != null) {
            spr_halo.gameObject.SetActive(false);
        }
    }

    public void SetDetail(EnetityInfo info) {
        // The level label shows only for a glyph level above 0; the halo is always hidden here.
        if (lbl_evo_lv != null && info.glyphsLv > 0) {
            lbl_evo_lv.gameObject.SetActive(true);
            lbl_evo_lv.text = Localization.Format("lv-display",info.glyphsLv);
        }
        if (spr_halo != null) {
            spr_halo.gameObject.SetActive(false);
        }
        // Non-hero entries with a visible frame get the frame sprite for their glyph level.
        if(spr_icon_frame != null && spr_icon_frame.gameObject.activeSelf && !info.IsHero()) {
            spr_icon_frame.spriteName = MyUtils.GetTroopFrame(info.glyphsLv);
        }
    }
   

    public static bool HasHeroSkillEffect(int troopId) {
        // Without a connection, hero 1001 at level 1 is used instead of player data.
        var heroId = WebSocketClient.instance.IsConnected ? Singleton<PlayerData>.Instance.currentHero : 1001;
        var heroLv = WebSocketClient.instance.IsConnected ? Singleton<PlayerData>.Instance.GetHeroLevel(heroId) : 1;
        var skillInfos = Singleton<HeroSkillProperty>.Instance.GetHeroSkills(heroId);
        // Returns true when any unlocked skill of that hero lists the troop as a target; null
        // entries and skills above the hero's level are skipped.
        for(int j = 0; j < skillInfos.Count; j++) {
            var skillInfo = skillInfos[j];
            if (skillInfo == null) continue;
            if (heroLv < skillInfo.lockLevel) continue;
            if (skillInfo.targetList.Contains(troopId)) return true;
        }
        return false;
    }
}
