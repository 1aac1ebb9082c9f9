using UnityEngine;

/// <summary>
/// 战斗中点玩家头像弹出的玩家信息
/// </summary>
public class IngameHeroInfo : MonoBehaviour
{
    public UISprite hero_spr;
    public UILabel name_txt;
    public UILabel lv_txt;
    public UILabel guild_txt;
    public UILabel record_txt;
    public UIButton close_btn;

    void Awake()
    {
        close_btn.onClick.Add(new EventDelegate(OnClickClose));
    }

    public void SetHeroInfo(PlayerSyncData data)
    {
        gameObject.SetActive(true);
        hero_spr.spriteName = string.Format("troop_{0}_circle", data.currentHero);
        name_txt.text = string.IsNullOrEmpty(data.title) ? data.playerNickName : string.Format("[[F0FB31]{0}[-]]{1}", Localization.Get("title" + data.title), data.playerNickName);
        lv_txt.text = string.Format("{0}  {1}", Localization.Format("lv-display", data.lv), Localization.Format("hero-lv", data.heroLv));
        guild_txt.text = data.guildName;
        record_txt.text = string.Format("{0}/{1}", data.win, data.lose);
    }

    void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        gameObject.SetActive(false);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ON_HIDE_INGAME_PLAYER_INFO);
    }
}
