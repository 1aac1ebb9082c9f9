/*
 * Renders one guild member row and the officer actions on it. Initial fills the labels and forces
 * the row into its collapsed state. The expand button either toggles the promote and demote
 * buttons or, during a guild battle, sends a match invite instead. Promotion to the top rank goes
 * through a safety-code check and a confirmation before the leader transfer is sent. Demoting a
 * member at Elite or below becomes a confirmed kick.
 */
using UnityEngine;

public class ClanMemberCell : MonoBehaviour
{
    public UILabel name_txt;
    public UILabel permission_txt;
    public UILabel score_txt;
    public UILabel st_txt;
    public UILabel online_txt;
    public UILabel chip_txt;
    public UIButton upgrade_btn;
    public UILabel upgrade_txt;
    public UIButton degrade_btn;
    public UILabel degrade_txt;
    public UIButton expand_btn;
    public UISprite expand_spr;

    GuildMember crt_member;

    /// <summary>
    /// Chooses between the cb/hcw and the st/hc counters in RefreshNumDisplay. Initial resets it to
    /// true.
    /// </summary>
    bool isWeekly = false;

    public int MemberID {
        get {
            return (crt_member != null) ? crt_member.id : 0;
        }
    }

    bool _is_expand = false;

    public bool is_expand {
        get {
            return _is_expand;
        }
        set {
            // The widget toggling runs only on a real change, which is why Initial pre-sets the
            // backing field.
            if (_is_expand != value) {
                if (value) {
                    permission_txt.gameObject.SetActive (true);
                    score_txt.gameObject.SetActive (true);
                    st_txt.gameObject.SetActive (false);
                    chip_txt.gameObject.SetActive (false);
                    upgrade_btn.gameObject.SetActive (true);
                    degrade_btn.gameObject.SetActive (true);
                    expand_spr.spriteName = "icon_del";
                } else {
                    permission_txt.gameObject.SetActive (true);
                    score_txt.gameObject.SetActive (true);
                    st_txt.gameObject.SetActive (true);
                    chip_txt.gameObject.SetActive (true);
                    upgrade_btn.gameObject.SetActive (false);
                    degrade_btn.gameObject.SetActive (false);
                    expand_spr.spriteName = "icon_add";
                }
                _is_expand = value;
            }
            // Runs on every assignment, even an unchanged one. The next rank is one above the
            // member's, and anything past Captain becomes Leader. Promoting to the viewer's own
            // rank is hidden, while a leader transfer stays available.
            if(upgrade_btn.gameObject.activeSelf)
            {
                GuildMember.Permission next_permission = (GuildMember.Permission)((crt_member.pe + 1 > GuildMember.Permission.Captain)? GuildMember.Permission.Leader : crt_member.pe + 1);
                if (next_permission != GuildMember.Permission.Leader && next_permission == GuildData.Instance.selfInfo.pe) {
                    upgrade_btn.gameObject.SetActive (false);
                    score_txt.gameObject.SetActive (true);
                }
            }
        }
    }
    // Use this for initialization
    void Awake ()
    {
        upgrade_btn.onClick.Clear ();
        degrade_btn.onClick.Clear ();
        expand_btn.onClick.Clear ();
        upgrade_btn.onClick.Add (new EventDelegate (OnClickUpgrade));
        degrade_btn.onClick.Add (new EventDelegate (OnClickDegrade));
        expand_btn.onClick.Add (new EventDelegate (OnClickExpand));
    }

    public static string GetLeftTime(System.TimeSpan ts)
    {
        string info = string.Empty;
        // Truncates to whole seconds. Zero or negative spans fail every check below and read as
        // just now.
        int ticks = (int)ts.TotalSeconds;
        ts = new System.TimeSpan (0, 0, ticks);
        // The largest non-zero unit wins. For example, 90,061 s gives 1 day and 1 hour.
        if (ts.Days > 0) {
            info = Localization.Format ("day-hour", ts.Days, ts.Hours) + Localization.Get("ago", true);
        } else if (ts.Hours > 0) {
            info = Localization.Format ("hour-minute", ts.Hours, ts.Minutes) + Localization.Get("ago", true);
        } else if (ts.Minutes > 0) {
            info = Localization.Format ("minutes", ts.Minutes) + Localization.Get("ago", true);
        } else {
            info = Localization.Get ("just-now", true);
        }
        return info;
    }

    public static string GetLeftTimeAround(System.TimeSpan ts)
    {
        string info = string.Empty;
        int ticks = (int)ts.TotalSeconds;
        ts = new System.TimeSpan (0, 0, ticks);
        // Same thresholds as GetLeftTime, but shows only the largest unit, so 90,061 s reads as 1
        // day.
        if (ts.Days > 0) {
            info = Localization.Format ("days", ts.Days) + Localization.Get("ago", true);
        } else if (ts.Hours > 0) {
            info = Localization.Format ("hours", ts.Hours) + Localization.Get("ago", true);
        } else if (ts.Minutes > 0) {
            info = Localization.Format ("minutes", ts.Minutes) + Localization.Get("ago", true);
        } else {
            info = Localization.Get ("just-now", true);
        }
        return info;
    }

    public void SetWeekly(bool weekly)
    {
        isWeekly = weekly;
        RefreshNumDisplay ();
    }

    public void Initial (GuildMember member)
    {
        isWeekly = true;
        crt_member = member;
        string member_name = MyUtils.ClearSuspectedBBCode (member.name);
        // The local player's own row is recolored with the gradient turned off.
        if (member.id == PlayerData.Instance.id) {
            name_txt.applyGradient = false;
            name_txt.text = string.Format("[E79B13]{0}[-]", member_name);
        }
        else
        {
            name_txt.applyGradient = true;
            name_txt.text = member_name;
        }
        permission_txt.text = MyUtils.GetGuildPermissionString (member.pe);
        RefreshNumDisplay ();      
        // Setting the field to true and then the property to false forces the setter to apply the
        // collapsed layout on a fresh cell.
        _is_expand = true;
        is_expand = false;
        if (member.online) {
            online_txt.text = Localization.Get ("friend-online", true);
            online_txt.color = Color.white;
        } else {
            online_txt.text = GetLeftTimeAround (ServerData.Instance.Now - member.lastLoginAt);
            online_txt.color = Color.grey;
        }
        // During a guild battle the expand button is always shown, and clicking it invites the
        // member instead of expanding the row.
        if (GuildData.Instance.isBattle) {
            expand_btn.gameObject.SetActive (true);
        } else if (GuildData.Instance.IsAdministrable (member)) {
            expand_btn.gameObject.SetActive (true);
            // Members at Elite or below get a kick action. Higher ranks get demote, which matches
            // the branch in OnClickDegrade.
            if (member.pe <= GuildMember.Permission.Elite) {
                degrade_txt.text = Localization.Get ("kick-btn", true);
                degrade_btn.normalSprite = "friends_btn_del";
            } else {
                degrade_txt.text = Localization.Get ("demote-btn", true);
                degrade_btn.normalSprite = "friends_btn_watch";
            }
        } else {
            expand_btn.gameObject.SetActive (false);
        }
    }

    void RefreshNumDisplay() {
        score_txt.text = string.Format ("(score) {0}", crt_member.score);
        if (isWeekly) {
            st_txt.text = string.Format ("(sig) {0}", crt_member.cb);
            chip_txt.text = string.Format ("(chip) {0}", crt_member.hcw);
        } else {
            st_txt.text = string.Format ("(sig) {0}", crt_member.st);
            chip_txt.text = string.Format ("(chip) {0}", crt_member.hc);
        }
    }

    void OnClickExpand ()
    {
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        if (GuildData.Instance.isBattle) {
            WebSocketClient.instance.GuildMatchInvite (crt_member.id, null);
            return;
        }
        // Uses the property so the upgrade-visibility check in the setter runs as well.
        is_expand = !is_expand;
    }

    void OnClickUpgrade ()
    {
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        // Same next-rank rule as the is_expand setter.
        GuildMember.Permission next_permission = (GuildMember.Permission)((crt_member.pe + 1 > GuildMember.Permission.Captain)? GuildMember.Permission.Leader : crt_member.pe + 1);
        if (next_permission == GuildMember.Permission.Leader) {
            // The leader transfer requires the safety code first, then a confirmation, and only
            // then the request.
            PlayerData.Instance.CheckSafetyCode (delegate {
                string hint = (next_permission == GuildMember.Permission.Leader) ? Localization.Format ("transfer-guild-leader-pre", crt_member.name) : Localization.Format ("promote-guild-member-pre", crt_member.name, MyUtils.GetGuildPermissionString (next_permission));
                Alert.Init (
                hint,
                delegate {
                    WebSocketClient.instance.GuildLeader (crt_member.id, null);
                });
            });
        } else {
            WebSocketClient.instance.GuildPromote (crt_member.id, null);
        }
    }

    void OnClickDegrade ()
    {
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        // A kick needs a confirmation that also warns about the signet reset. Demotion is sent
        // directly.
        if (crt_member.pe <= GuildMember.Permission.Elite) {
            Alert.Init (Localization.Format ("kick-member-hint", crt_member.name) + "\n" + Localization.Get ("guild-signet-clear", true), () => {
                // The name is captured before the request so the success alert can still use it.
                string mem_name = crt_member.name;
                WebSocketClient.instance.GuildKick (crt_member.id, (success) => {
                    if (success) {
                        Alert.Init (Localization.Format ("kick-clan-member", PlayerData.Instance.nickname, mem_name));
                        return true;
                    }
                    return false;
                });
            });
        } else {
            WebSocketClient.instance.GuildDemote (crt_member.id, null);
        }
    }

    public void OnClickMember ()
    {
        // MemberID is 0 when no member has been set.
        StatusWin.ShowStatus (MemberID);
    }
}
