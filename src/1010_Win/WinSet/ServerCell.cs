using UnityEngine;

public class ServerCell : MonoBehaviour
{
    public UILabel name_txt;
    public UILabel ping_txt;
    public UISprite flag_spr;
    public UISprite using_spr;

    [HideInInspector]
    public string serverId;

    public bool isUsing
    {
        get { return using_spr.gameObject.activeSelf; }
        set { using_spr.gameObject.SetActive(value); }
    }

    public void SetServerInfo(GameServerInfo info)
    {
        serverId = info.id;
        name_txt.text = string.IsNullOrEmpty(info.city) ? Localization.Get(info.tag) : Localization.Get(info.city);
        flag_spr.spriteName = info.flag;
        if (info.IsActive)
        {
            SetPing(info.ping);
        }
        else
        {
            SetMaintain();
        }
    }

    public void SetPing(long ping)
    {
        ping_txt.text = string.Format("{0}{1}ms[-]", ping < 150 ? "[49B449]" : (ping < 300 ? "[FFBD2B]" : "[FF0000]"), ping);
    }

    public void SetMaintain()
    {
        ping_txt.text = Localization.Get("server-maintain");
    }
}
