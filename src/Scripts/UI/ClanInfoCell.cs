/*
 * Renders one guild row, either from a GuildInfo for joining or from a RankingGuild for
 * leaderboards. Only the GuildInfo path stores the guild, drives the apply button, and lets later
 * localization changes re-render the level, member count and join limit. Clicking apply sends a
 * join request for the stored guild id and hides the button once the server accepts.
 */
using UnityEngine;

public class ClanInfoCell : MonoBehaviour
{
    public UILabel name_txt;
    public UIButton apply_btn;
    public UILabel score_txt;
    public UILabel level_txt;
    public UILabel member_num_txt;
    public UILabel button_txt;
    public UILabel limit_txt;
    GuildInfo crt_info;

    void Awake ()
    {
        if (apply_btn != null) {
            // Clears existing handlers first so that only OnClickApply is left attached to the
            // button.
            apply_btn.onClick.Clear ();
            apply_btn.onClick.Add (new EventDelegate (OnClickApply));
        }
        Localization.onLocalize += OnLocalize;
    }

    void OnDestroy ()
    {
        Localization.onLocalize -= OnLocalize;
    }

    void OnLocalize ()
    {
        // Cells set up from a RankingGuild never store crt_info, so they ignore language changes.
        if (crt_info == null) {
            return;
        }
        if (level_txt != null) {
            level_txt.text = string.Format ("{0}:{1}", Localization.Get ("level", true), crt_info.level);
        }
        member_num_txt.text = string.Format ("{0}({1}/{2})", Localization.Get ("member-num", true), crt_info.num, Grid.GetGuildMemberLimit(crt_info.level));
        limit_txt.text = Localization.Format ("guild-join-limit", crt_info.joinLimit);
    }

    public void Init (GuildInfo info, bool enableApply)
    {
        crt_info = info;
        score_txt.text = string.Format ("(score){0}", info.score);
        if (level_txt != null) {
            level_txt.text = string.Format ("{0}:{1}", Localization.Get ("level", true), info.level);
        }
        member_num_txt.text = string.Format ("{0}/{1}", info.num, Grid.GetGuildMemberLimit(info.level));
        // The score requirement is shown only to players below it.
        if (PlayerData.Instance.score < info.joinLimit) {
            limit_txt.text = string.Format ("(score){0}", info.joinLimit);
            limit_txt.gameObject.SetActive (true);
        } else {
            limit_txt.gameObject.SetActive (false);
        }
        string guild_name = crt_info.name.Replace ("\n", string.Empty).Replace ("\r", string.Empty);
        // Guild names that look like they carry markup are cleaned before being shown.
        if (MyUtils.CheckBBCode(guild_name)) {
            guild_name = MyUtils.ClearSuspectedBBCode (guild_name);
        }
        name_txt.text = guild_name;
        if (apply_btn != null) {
            // Visible only when the caller allows it, the guild is not full, and the player meets
            // the score limit. For example, 30 members with a cap of 30 hides the button.
            apply_btn.gameObject.SetActive (enableApply && info.num < Grid.GetGuildMemberLimit(info.level) && PlayerData.Instance.score >= info.joinLimit);
            // joinType 2 shows a disabled button. Values other than 0, 1 or 2 leave the caption
            // and enabled state from earlier use.
            if (info.joinType == 2) {
                button_txt.text = Localization.Get ("refuse-to-join", true);
                apply_btn.isEnabled = false;
            } else if (info.joinType == 1) {
                button_txt.text = Localization.Get ("apply-for", true);
                apply_btn.isEnabled = true;
            } else if (info.joinType == 0) {
                button_txt.text = Localization.Get ("join-clan-btn", true);
                apply_btn.isEnabled = true;
            }
        }
    }

    public void Init (RankingGuild rank)
    {
        score_txt.text = string.Format ("(score){0}", rank.score);
        if (level_txt != null) {
            level_txt.text = string.Format ("{0}:{1}", Localization.Get ("level", true), rank.level);
        }
        member_num_txt.text = string.Format ("{0}({1}/{2})", Localization.Get ("member-num", true), rank.num, Grid.GetGuildMemberLimit(rank.level));
        name_txt.text = rank.name;
        limit_txt.gameObject.SetActive (false);
        if (apply_btn != null) {
            apply_btn.gameObject.SetActive (false);
        }
    }

    void OnClickApply ()
    {
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        WebSocketClient.instance.GuildJoin (crt_info.id, (success) => {
            if (success) {
                Alert.Init (Localization.Get ("join-clan-success", true));
                apply_btn.gameObject.SetActive (false);
                return true;
            }
            return false;
        });
    }
}
