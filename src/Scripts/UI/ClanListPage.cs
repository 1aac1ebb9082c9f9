using UnityEngine;

// 未加入公会时的公会列表页: 可加入的公会, 创建公会; 加入或创建后进入公会页
public class ClanListPage : MonoBehaviour
{
    public UIGrid grid;
    public ClanInfoCell clan_cell;
    public UIButton create_btn;
    public UIButton close_btn;

    private ListContainer<ClanInfoCell> container;

    void Awake()
    {
        container = new ListContainer<ClanInfoCell>(clan_cell, true, grid.transform);
        create_btn.onClick.Add(new EventDelegate(OnClickCreate));
        close_btn.onClick.Add(new EventDelegate(OnClickClose));
    }

    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GUILD_UPDATE_ID, OnJoinGuild);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GUILD_UPDATE_ID, OnJoinGuild);
    }

    void OnEnter()
    {
        WebSocketClient.instance.GuildList((s) => {
            if (s) {
                Refresh();
            }
            return false;
        });
    }

    void Refresh()
    {
        container.Reset();
        foreach (GuildInfo info in Singleton<GuildData>.Instance.guildList) {
            container.GetObject().Init(info, true);
            container.MoveNext();
        }
        container.UnifyRest();
        grid.Reposition();
    }

    void OnJoinGuild(Notification no)
    {
        MyPage.RootSwitchBack();
        MyPage.RootSwitchTo("ClanPage");
    }

    void OnClickCreate()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        PurchaseWin.Init(ShopPage.PRODUCT_CREATE_CLAN);
    }

    void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        MyPage.RootSwitchBack();
    }
}
