using UnityEngine;

/// <summary>
/// 请求碎片时选择英雄的面板
/// </summary>
public class ClanSelectChip : MonoBehaviour
{
    public TroopIcon hero_icon;
    public UIButton close_btn;

    private ListContainer<TroopIcon> container;

    void Awake ()
    {
        close_btn.onClick.Add (new EventDelegate (OnClickClose));
    }

    public void SetEnable (bool enable)
    {
        gameObject.SetActive (enable);
        if (enable) {
            Refresh ();
        }
    }

    void Refresh ()
    {
        if (container == null) {
            container = new ListContainer<TroopIcon> (hero_icon, true);
        }
        container.Reset ();
        Vector3 pos = hero_icon.transform.localPosition;
        foreach (var info in Grid.GetEnetityInfos ()) {
            if (!info.IsHero () || info.hidden) {
                continue;
            }
            TroopIcon icon = container.GetObject ();
            container.MoveNext ();
            icon.SetChipID (info.id);
            icon.SetClickCallback (OnClickHero);
            icon.transform.localPosition = pos + new Vector3 (((container.UsingCount - 1) % 5) * 100f, -((container.UsingCount - 1) / 5) * 100f, 0f);
        }
        container.UnifyRest ();
    }

    void OnClickHero (GameObject go, int heroID)
    {
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        WebSocketClient.instance.GuildDonateRequest (heroID, (s) => {
            if (s) {
                SetEnable (false);
            }
            return false;
        });
    }

    void OnClickClose ()
    {
        SoundManager.PlaySFX ("Sounds/sfx/cancel");
        SetEnable (false);
    }
}
