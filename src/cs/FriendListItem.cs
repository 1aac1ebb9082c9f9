/*
 * Shows one row of the friend grid, either a pending request or a friend. Init stores the name,
 * id, hero and request flag and shows agree and decline only for requests. Update calls Refresh
 * every frame, which reads live state, online status, remark and unread flag from
 * PlayerData.friendsInfo. Refresh also chooses which action button shows, disabling invite or team
 * while the id is in FriendList's cooldown pools. Clicks send WebSocketClient requests and stamp
 * those pools with Time.time.
 */
using System;
using UnityEngine;

public class FriendListItem : MonoBehaviour
{
    public UILabel label_txt;
    public UILabel state_txt;
    public UISprite spr_msg;
    public UISprite spr_icon;
    public UISprite spr_icon_bg;
    public UIButton btn_cell;

    [HideInInspector]
    public FriendList rootList;

    public UIButton btn_invite;
    public UIButton btn_team;
    public UIButton btn_watch;

    public UIButton btn_agree;
    public UIButton btn_decline;

    [HideInInspector]
    public string nickname;
    [HideInInspector]
    public int id;

    public bool is_request;
    public int friendHero;

    public string id_str
    {
        get
        {
            return id.ToString();
        }
    }

    public PlayerState state
    {
        get
        {
            // state and remark index friendsInfo directly and throw for ids not in it; online and
            // hasMsg check first and return false.
            return Singleton<PlayerData>.Instance.friendsInfo[id].state;
        }
    }

    public string remark
    {
        get
        {
            return Singleton<PlayerData>.Instance.friendsInfo[id].remark;
        }
    }

    public bool online
    {
        get
        {
            if (Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(id))
            {
                return Singleton<PlayerData>.Instance.friendsInfo[id].online;
            }
            return false;
        }
    }

    public bool hasMsg
    {
        get
        {
            if (Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(id))
            {
                return Singleton<PlayerData>.Instance.friendsInfo[id].hasMsg;
            }
            return false;
        }
        set
        {
            // The setter indexes directly, so it needs the id to be in friendsInfo.
            Singleton<PlayerData>.Instance.friendsInfo[id].hasMsg = value;
        }
    }

    void Awake()
    {
        // Existing click entries are cleared first, so each button calls only the handler added
        // below.
        btn_cell.onClick.Clear();
        btn_invite.onClick.Clear();
        btn_team.onClick.Clear();
        btn_watch.onClick.Clear();
        btn_agree.onClick.Clear();
        btn_decline.onClick.Clear();
        btn_cell.onClick.Add(new EventDelegate(OnClickSelf));
        btn_invite.onClick.Add(new EventDelegate(OnClickInvite));
        btn_team.onClick.Add(new EventDelegate(OnClickTeam));
        btn_watch.onClick.Add(new EventDelegate(OnClickWatch));

        btn_agree.onClick.Add(new EventDelegate(OnClickAgree));
        btn_decline.onClick.Add(new EventDelegate(OnClickDecline));
    }

    public void Init(string name, int id, int friendHero, bool isRequest = false)
    {
        this.nickname = name;
        this.id = id;
        this.friendHero = friendHero;
        this.is_request = isRequest;

        btn_agree.gameObject.SetActive(isRequest);
        btn_decline.gameObject.SetActive(isRequest);
        // Request rows show a white notice; friend rows start gray with no text until Refresh
        // fills it.
        state_txt.text = isRequest ? Localization.Get("notice-addfriend") : string.Empty;
        state_txt.color = isRequest ? Color.white : Color.gray;

        // All action buttons start hidden; Refresh decides which one to show for friends.
        btn_invite.gameObject.SetActive(false);
        btn_watch.gameObject.SetActive(false);
        btn_team.gameObject.SetActive(false);

        RefreshIcon();
    }

    public void RefreshIcon()
    {
        // Hero ids below 1000 fall back to the 1001 icon. Example: 0 gives "troop_1001_circle",
        // 1005 gives "troop_1005_circle".
        if (friendHero < 1000)
        {
            spr_icon.spriteName = string.Format("troop_{0}_circle", 1001);
        }
        else
        {
            spr_icon.spriteName = string.Format("troop_{0}_circle", friendHero);
        }

        spr_icon_bg.spriteName = "player_head_bg";
        spr_icon_bg.width = 94;
        spr_icon_bg.height = 84;
    }

    bool IsWaiting()
    {
        // ENLIST, PRIVATE and RESULT count as waiting; any other non-IDLE state while online reads
        // as playing.
        if(state == PlayerState.ENLIST || state == PlayerState.PRIVATE || state == PlayerState.RESULT)
        {
            return true;
        }

        return false;
    }

    void Update()
    {
        Refresh();
    }

    public void Refresh()
    {
        label_txt.text = nickname;
        // Request rows stop after the nickname, since the lookups below index friendsInfo, which
        // lacks their id.
        if(is_request)
        {
            return;
        }

        // A non-empty remark replaces the nickname.
        label_txt.text = string.IsNullOrEmpty(remark) ? nickname : remark;
        state_txt.color = online ? Color.white : Color.gray;
        if (!online)
        {
            state_txt.text = Localization.Get("friend-offline");
        }
        else
        {
            if(state == PlayerState.IDLE)
            {
                state_txt.text = Localization.Get("friend-online");
            }
            else
            {
                if(IsWaiting())
                {
                    state_txt.text = Localization.Get("friend-waiting");
                }
                else
                {
                    state_txt.text = Localization.Get("friend-playing");
                }
            }
        }
        
        // The selected friend's row uses a different background sprite.
        btn_cell.normalSprite = rootList.selectPlayer == id ? "bg_4" : "bg_3";

        spr_msg.gameObject.SetActive(hasMsg);

        // The player's own ready window and room page being visible limits which actions are
        // offered.
        bool busy_in_readying = ReadyWin.instance.gameObject.activeSelf;
        bool busy_in_room = RoomPage.instance.gameObject.activeSelf;
        // An online, playing friend gets watch when neither window is open. An online, idle friend
        // gets invite if the room page is open, otherwise team, while the ready window is closed.
        // Invite and team are disabled while their cooldown key exists, and every other case hides
        // all three.
        if (online && state == PlayerState.PLAYING && (busy_in_readying == false) && (busy_in_room == false))
        {
            btn_invite.gameObject.SetActive(false);
            btn_watch.gameObject.SetActive(true);
            btn_team.gameObject.SetActive(false);
        }
        else if (online && state == PlayerState.IDLE && (busy_in_readying == false))
        {
            btn_watch.gameObject.SetActive(false);
            if(busy_in_room)
            {
                btn_team.gameObject.SetActive(false);
                btn_invite.gameObject.SetActive(true);
                btn_invite.isEnabled = FriendList.s_invite_cd.ContainsKey(this.id_str) == false;
            }
            else if(busy_in_readying == false)
            {
                btn_invite.gameObject.SetActive(false);
                btn_team.gameObject.SetActive(true);
                btn_team.isEnabled = FriendList.s_invite_team_cd.ContainsKey(this.id_str) == false;
            }
        }
        else
        {
            btn_invite.gameObject.SetActive(false);
            btn_watch.gameObject.SetActive(false);
            btn_team.gameObject.SetActive(false);
        }
       
        RefreshIcon();
    }

    public void OnClickSelf()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Friends are selected and their unread flag cleared; any other id, such as a request
        // sender, opens a status window.
        if (Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(id))
        {
            rootList.DoSelectPlayer(id);
            hasMsg = false;
        }
        else
        {
            StatusWin.ShowStatus(id);
        }
    }

    void OnClickInvite()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.MatchInvite(id, Singleton<MatchingData>.Instance.name);
        // The stamp disables invite until FriendList.Update removes it after INVITE_COOLDOWN.
        FriendList.s_invite_cd[this.id_str] = UnityEngine.Time.time;
    }

    void OnClickTeam()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.TeamRequest(id);
        FriendList.s_invite_team_cd[this.id_str] = UnityEngine.Time.time;
    }

    void OnClickWatch()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Watching is requested only when the friend has a non-empty playing room id.
        string roomid = Singleton<PlayerData>.Instance.friendsInfo[id].playingRoom;
        if (!string.IsNullOrEmpty(roomid))
        {
            WebSocketClient.instance.Watch(roomid, id, delegate (bool b)
            {
                if (b)
                {
                    return true;
                }
                return false;
            });
        }
    }

    void OnClickAgree()
    {
        // The request is accepted only below friendsLimit. Otherwise a friend-needmore alert
        // formatted with Grid.GetAFriendPrice is shown, and its callback opens PurchaseWin.
        if(Singleton<PlayerData>.Instance.friendsInfo.Count < Singleton<PlayerData>.Instance.friendsLimit)
        {
            WebSocketClient.instance.FriendAccept(this.id);
        }
        else
        {
            Alert.Init(Localization.Format("friend-needmore", Grid.GetAFriendPrice()), delegate ()
            {
                PurchaseWin.Init(2, null, null, null);
            });
        }
    }

    void OnClickDecline()
    {
        WebSocketClient.instance.FriendDecline(this.id);
    }
}
