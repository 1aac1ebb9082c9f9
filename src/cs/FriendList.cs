/*
 * Runs the friends panel: a grid of pending requests plus friends, or blacklisted players,
 * depending on the tab. Selecting a friend slides in a second-level node holding the chat box and
 * action board. Rebuild recreates grid rows from PlayerData and sets isChanged. The next Update
 * resets the scroll and calls ShowFriendList to refresh the header and reposition. Static
 * dictionaries map id strings to the Time.time of the last invite, team, add or room-number
 * action, and expired entries are dropped once per frame. Open and close use position tweens whose
 * X positions InitialTweenData captures once from the anchored layout.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FriendList : MonoBehaviour
{
    public enum FriendTab  {
		TabFriend = 0,
        TabBlack = 1,
    }
    private FriendTab tab = FriendTab.TabFriend;
	/// <summary>
	/// Static, so even with several FriendList instances the cooldown pools are purged at most once
	/// per frame.
	/// </summary>
	private static int last_frame_cd_updated = 0;
    /// <summary>
    /// Each cooldown pool maps a player id string to the Time.time of the action; a key being
    /// present means that action is still cooling down for that player.
    /// </summary>
    public static Dictionary<string, float> s_invite_cd = new Dictionary<string, float>();
    public static Dictionary<string, float> s_invite_team_cd = new Dictionary<string, float>();
    public static Dictionary<string, float> s_add_friend_cd = new Dictionary<string, float>();
    public static Dictionary<string, float> s_send_room_num_cd = new Dictionary<string, float>();

    public static FriendList instance;
    public UIGrid grid;
    public FriendListItem friendItem;
    public BlackListItem blackItem;

    public UILabel friendCount;
    public UIButton add_btn;
    public UIButton close_btn;
    public UIWidget cover_bg;

	public UIButton friend_btn;
	public UIButton black_btn;
    public UIButton friend_black_btn;
    public UILabel friend_black_lab;

    public FriendChatBox chatBox;
    public FriendHandleBoard handlerBoard;
    public UIWidget level1Node;
    public UIWidget level2Node;
    public UIWidget level2SubNode;
    public UIWidget rootNode;

    public UIInput chat_input;
    private bool isOpen;
    private bool isChanged;
    /// <summary>
    /// A negative value means no friend is selected; assign through selectPlayer so the
    /// second-level node follows.
    /// </summary>
    public int _selectPlayerID;
    private bool has_initial = false;
    /// <summary>
    /// Reused buffer for expired keys, because a Dictionary cannot be changed while it is being
    /// enumerated.
    /// </summary>
    private dfList<string> _idBuffer = new dfList<string>();


    private TweenPosition openLevel1;
    private TweenPosition openLevel2;
    private TweenPosition openLevel2Sub;
    private TweenPosition closeAll;


    //TweenData begin
    [SerializeField][HideInInspector] private bool hasInitTween = false;

    [SerializeField][HideInInspector] private float pxScreenWidth;
    [SerializeField][HideInInspector] private float rootStartPosX;
    [SerializeField][HideInInspector] private float rootEndPosX;
    [SerializeField][HideInInspector] private float lv1StartPosX;
    [SerializeField][HideInInspector] private float lv1EndPosX;
    [SerializeField][HideInInspector] private float lv2StartPosX;
    [SerializeField][HideInInspector] private float lv2EndPosX;
    [SerializeField][HideInInspector] private float lv2SubStartPosX;
    [SerializeField][HideInInspector] private float lv2SubEndPosX;
    //TweenData end

    public int selectPlayer
    {
        get
        {
            return _selectPlayerID;
        }
        set
        {
            _selectPlayerID = value;
            // A negative id hides the second-level node. Otherwise the first selection activates
            // it and slides the whole node in, while later selections animate only the sub node.
            // Either way, the chat box and handler board are reinitialised for the new id.
            if (_selectPlayerID < 0)
            {
                level2Node.gameObject.SetActive(false);
            }
            else
            {
                if (!level2Node.gameObject.activeSelf)
                {
                    level2Node.gameObject.SetActive(true);
                    OpenLevel2Node();
                }
                else
                {
                    OpenLevel2SubNode();
                }
                chatBox.Initial(_selectPlayerID);
                handlerBoard.Initial(_selectPlayerID);
            }
        }
    }

    public bool IsOpen()
    {
        return this.isOpen;
    }

    void Awake()
    {
        // This subscription is made on every Awake, outside the has_initial guard.
        RoomClient.instance.onJoinRoom += OnJoinRoom;
        if (!has_initial)
        {
            instance = this;
            add_btn.onClick.Add(new EventDelegate(AddFriend));
            close_btn.onClick.Add(new EventDelegate(this.CloseView));
            friend_btn.onClick.Add(new EventDelegate(this.TabFriend));
            black_btn.onClick.Add(new EventDelegate(this.TabBlack));
            friend_black_btn.onClick.Add(new EventDelegate(this.ClockFriendBlack));
            UIEventListener.Get(cover_bg.gameObject).onClick = OnClickCover;
            FriendList.last_frame_cd_updated = UnityEngine.Time.frameCount;

            // Requests sort first. Each friend gets a key: its state's enum value, raised to
            // int.MaxValue-1 if online and to int.MaxValue if it has unread messages. The higher
            // key sorts first and ties fall back to nickname order. Example: A unread against B
            // online gives sortB - sortA = -1, so A comes first.
            grid.onCustomSort = delegate (Transform a, Transform b)
            {
                FriendListItem itemA = a.GetComponent<FriendListItem>();
                FriendListItem itemB = b.GetComponent<FriendListItem>();
                if (itemA == null || itemB == null)
                {
                    return 0;
                }

                // With at least one request: only B a request returns 1 (A after B), only A
                // returns -1, both return 0.
                if (itemA.is_request || itemB.is_request)
                {
                    if (!itemA.is_request)
                    {
                        return 1;
                    }
                    if (!itemB.is_request)
                    {
                        return -1;
                    }
                    return 0;
                }

                // Reached only when both rows are friends, whose ids are expected in friendsInfo;
                // the indexer throws otherwise.
                PlayerState stateA = Singleton<PlayerData>.Instance.friendsInfo[itemA.id].state;
                bool onlineA = Singleton<PlayerData>.Instance.friendsInfo[itemA.id].online;
                int sortA = (int)stateA;
                if (onlineA)
                {
                    sortA = int.MaxValue - 1;
                }

                bool hasMsgA = Singleton<PlayerData>.Instance.friendsInfo[itemA.id].hasMsg;
                if (hasMsgA)
                {
                    sortA = int.MaxValue;
                }

                PlayerState stateB = Singleton<PlayerData>.Instance.friendsInfo[itemB.id].state;
                bool onlineB = Singleton<PlayerData>.Instance.friendsInfo[itemB.id].online;
                int sortB = (int)stateB;
                if (onlineB)
                {
                    sortB = int.MaxValue - 1;
                }

                bool hasMsgB = Singleton<PlayerData>.Instance.friendsInfo[itemB.id].hasMsg;
                if (hasMsgB)
                {
                    sortB = int.MaxValue;
                }

                if (sortA == sortB)
                {
                    return string.Compare(itemA.nickname, itemB.nickname);
                }
                else
                {
                    return sortB - sortA;
                }
            };

            // The templates are moved out of the grid and hidden, so DestroyChildren in Rebuild
            // leaves them alone and they never show as rows.
            friendItem.transform.parent = base.transform;
            friendItem.gameObject.SetActive(false);

            blackItem.transform.parent = base.transform;
            blackItem.gameObject.SetActive(false);
        }
        Localization.onLocalize += OnLocalize;
    }

    void OnDestroy()
    {
        Localization.onLocalize -= OnLocalize;
    }

    void OnLocalize()
    {
        if (gameObject.activeSelf)
        {
            RefreshLocalize();
        }
    }
   
    void Update()
	{
		if(isChanged) {

            // Deferred from Rebuild, so the scroll reset and repositioning happen after the new
            // rows exist.
            grid.GetComponent<UIScrollView>().ResetPosition();
            ShowFriendList();
            isChanged = false;
		}

        // Whichever FriendList updates first in a frame purges all four pools and stamps the
        // frame.
        if(FriendList.last_frame_cd_updated != Time.frameCount)
        {
            updateCooldownPool(FriendList.s_invite_cd, GlobalConfig.INVITE_COOLDOWN);
            updateCooldownPool(FriendList.s_invite_team_cd, GlobalConfig.INVITE_TEAM_COOLDOWN);
            updateCooldownPool(FriendList.s_add_friend_cd, GlobalConfig.ADD_FRIEND_COOLDOWN);
            updateCooldownPool(FriendList.s_send_room_num_cd, GlobalConfig.SEND_ROOM_NUM_COOLDOWN);

            FriendList.last_frame_cd_updated = UnityEngine.Time.frameCount;
        }
	}

    void updateCooldownPool(Dictionary<string, float> dic, float cd)
    {
        // Empty pools return before reading the time or touching the buffer.
        if(dic.Count == 0)
        {
            return;
        }

        float curTime = UnityEngine.Time.time;
        _idBuffer.Clear();
        Dictionary<string, float>.Enumerator iter = dic.GetEnumerator();
        while (iter.MoveNext())
        {
            // Elapsed time since the stamp. Example: a cooldown of 10 and a stamp at 100 means the
            // entry is removed on the first update at or after time 110.
            float time = curTime - iter.Current.Value;
            if (time >= cd)
            {
                _idBuffer.Add(iter.Current.Key);
            }
        }
        
        // Removal happens only after enumeration finishes.
        for (int i = 0; i < _idBuffer.Count; ++i)
        {
            dic.Remove(_idBuffer[i]);
        }
    }

    void OnEnable()
    {
        // Handlers are attached and the list built only when PlayerData and its friends map exist;
        // OnDisable detaches the same handlers.
        if (Singleton<PlayerData>.Instance != null && Singleton<PlayerData>.Instance.friendsInfo != null)
        {
            Singleton<PlayerData>.Instance.onFriendsChange += Rebuild;
            Singleton<PlayerData>.Instance.onFriendsInfo += ShowFriendList;

            Rebuild();
				
            RefreshLocalize();
        }
    }

    void OnDisable()
    {
        if (Singleton<PlayerData>.Instance != null)
        {
            Singleton<PlayerData>.Instance.onFriendsChange -= Rebuild;
            Singleton<PlayerData>.Instance.onFriendsInfo -= ShowFriendList;
        }
    }

    public void RefreshLocalize()
    {
        chat_input.defaultText = Localization.Get("tap-to-type");
    }

    void Rebuild()
    {
        // Every grid row is destroyed; the hidden templates were moved out in Awake.
        GameObjectExtension.DestroyChildren(grid.gameObject);

        if (tab == FriendTab.TabFriend)
        {
            Dictionary<int, FriendRequestInfo>.Enumerator iter = Singleton<PlayerData>.Instance.friendRequest.GetEnumerator();
            while(iter.MoveNext())
            {
                // A request is skipped if the sender is already a friend or is blacklisted, so a
                // player never appears twice.
                if(Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(iter.Current.Key))
                {
                    continue;
                }

                if(Singleton<PlayerData>.Instance.InBlacklist(iter.Current.Key))
                {
                    continue;
                }

                FriendListItem item = GameObjectPool.Instantiate<FriendListItem>(friendItem.gameObject, grid.transform, Vector3.zero);
                item.Init(iter.Current.Value.name, iter.Current.Key, iter.Current.Value.hero, true);
                item.rootList = this;
            }

            foreach (ServerPlayer info in Singleton<PlayerData>.Instance.friendsInfo.Values)
            {
                // Friend rows are added after request rows, but the final order comes from the
                // grid's custom sort.
                FriendListItem item = GameObjectPool.Instantiate<FriendListItem>(friendItem.gameObject, grid.transform, Vector3.zero);
                item.Init(info.name, info.id, info.currentHero);
                item.rootList = this;
            }
        }
        else
        {
            foreach (BlackPlayer info in Singleton<PlayerData>.Instance.blacklist)
            {
                BlackListItem item = GameObjectPool.Instantiate<BlackListItem>(blackItem.gameObject, grid.transform, Vector3.zero);
                item.Init(info.name, info.userid);
            }
        }

        isChanged = true;

        // If the open action board shows a player no longer in friendsInfo, level2Node is moved to
        // x 10000 instead of being deactivated.
        if (handlerBoard.gameObject.activeSelf)
        {
            if (Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(handlerBoard.playerID) == false)
            {
                level2Node.transform.localPosition = new Vector3(10000, 0, 0);
            }
        }
    }

    void ShowFriendList()
    {
        // The blacklist cap comes from game config, with 100 as the default.
        int max_count = Grid.GetGameConfig<int>("blacklist_limit", 100);

        if(tab == FriendTab.TabFriend)
        {
            // Format puts the label first. Example: 12 friends with a limit of 50 gives the label
            // followed by "(12/50)".
            friendCount.text = string.Format("{2}({0}/{1})", Singleton<PlayerData>.Instance.friendsInfo.Count, Singleton<PlayerData>.Instance.friendsLimit, Localization.Get("friend"));
            // The toggle button's label names the other tab, not the current one.
            friend_black_lab.text = Localization.Get("blacklist");
        }
        else
        {
            friendCount.text = string.Format("{2}({0}/{1})", Singleton<PlayerData>.Instance.blacklist.Count, max_count, Localization.Get("blacklist"));
            friend_black_lab.text = Localization.Get("friend");
        }

        // Friend rows are 82 tall and blacklist rows 55; Reposition applies this with the custom
        // sort.
        grid.cellHeight = tab == FriendTab.TabFriend ? 82 : 55;
        grid.Reposition();
    }

    public void OpenView()
    {
        tab = FriendTab.TabFriend;
        friend_btn.normalSprite = "tab_select";
        black_btn.normalSprite = "tab_normal";

        // Turning the object off and on forces OnDisable and OnEnable, so handlers are reattached
        // and Rebuild runs even if it was already open.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        cover_bg.gameObject.SetActive(true);
        this.isOpen = true;
        // Hides any second-level node left from a previous session.
        this.selectPlayer = -1;
        ShowFriendList();

        // 动画相关
        InitialTweenData();
        OpenLevel1Node();
    }

    public void CloseView()
    {
        // Repeated closes are ignored, so the close tween and sound run once.
        if (!this.isOpen)
            return;

        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");

        this.isOpen = false;
        this.selectPlayer = -1;
        // 关闭动画
        CloseAllView();
    }
	
	public void TabFriend()
	{
		tab = FriendTab.TabFriend;
		friend_btn.normalSprite = "tab_select";
		black_btn.normalSprite = "tab_normal";
        Rebuild();
        ShowFriendList();
    }
	
	public void TabBlack()
	{
		tab = FriendTab.TabBlack;
		black_btn.normalSprite = "tab_select";
		friend_btn.normalSprite = "tab_normal";
        Rebuild();
        ShowFriendList();
    }

    /// <summary>
    /// Flips tab between the two values and rebuilds; the tab sprites are not changed here.
    /// </summary>
    public void ClockFriendBlack()
    {
        if(tab == FriendTab.TabFriend)
        {
            tab = FriendTab.TabBlack;
        }
        else
        {
            tab = FriendTab.TabFriend;
        }

        Rebuild();
        ShowFriendList();
    }

    void OnClickCover(GameObject go)
    {
        CloseView();
    }

    void AddFriend()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The current tab is passed so the add window knows which list it is for.
        AddFriendWin.Init(tab);
    }

    void OnJoinRoom()
	{
		if(IsOpen()) {
		}
	}

    public void DoSelectPlayer(int playerID)
    {
        // Entry point list items use to select a friend through the selectPlayer setter.
        this.selectPlayer = playerID;
    }

    #region TweenMethods
    public bool HasInitTween
    {
        get { return hasInitTween;}
    }
        
    public void InitialTweenData()
    {
        // Runs once, because clearing the anchors below means later calls would read positions no
        // longer driven by layout.
        if (hasInitTween == true)
        {
            return;
        }
        // The root's hidden start is one panel width to its right. Example: width 1280 at x 0
        // gives a start of 1280.
        pxScreenWidth = rootNode.width;

        rootEndPosX = rootNode.transform.localPosition.x;
        rootStartPosX = rootEndPosX + pxScreenWidth;

        // Level 1 anchors are refreshed before its end position is read; its start is one node
        // width further right.
        level1Node.UpdateAnchors();
        lv1EndPosX = level1Node.transform.localPosition.x;
        lv1StartPosX = lv1EndPosX + level1Node.width;

        rootNode.UpdateAnchors();
        level1Node.UpdateAnchors();
        level2Node.UpdateAnchors();
        level2SubNode.UpdateAnchors();
        chatBox.GetComponent<UIWidget>().UpdateAnchors();
        handlerBoard.GetComponent<UIWidget>().UpdateAnchors();

        lv2EndPosX = level2Node.transform.localPosition.x;
        // The second-level nodes start only 20 units right of their end, so they nudge in while
        // fading rather than sliding across.
        lv2StartPosX = lv2EndPosX + 20f;

        lv2SubEndPosX = level2SubNode.transform.localPosition.x;
        lv2SubStartPosX = lv2SubEndPosX + 20f;

        // Anchors are cleared so anchor updates no longer override the tweened positions.
        rootNode.SetAnchor(null);
        level1Node.SetAnchor(null);
        level2Node.SetAnchor(null);
        level2SubNode.SetAnchor(null);
        chatBox.GetComponent<UIWidget>().SetAnchor(null);
        handlerBoard.GetComponent<UIWidget>().SetAnchor(null);
        
        hasInitTween = true;
    }

    // 立即终结掉Tween，以免影响动画撤消
    private void ResetTweens()
    {
        if (openLevel1 != null)
        {
            // Each running tween jumps to its end value and its reference is dropped.
            openLevel1.SetEndToCurrentValue();
            openLevel1 = null;
        }

        if (openLevel2 != null)
        {
            openLevel2.SetEndToCurrentValue();
            openLevel2 = null;
        }

        if (openLevel2Sub != null)
        {
            openLevel2Sub.SetEndToCurrentValue();
            openLevel2Sub = null;
        }

        if (closeAll != null)
        {
            closeAll.SetEndToCurrentValue();
            closeAll = null;
        }
    }

    private void OnTweenFinished()
    {
        // closeAll is set only by CloseAllView, so deactivation and the FRIEND_TAB_CLOSE notice
        // follow the close tween; it is checked before ResetTweens clears it.
        if (closeAll != null)
        {
            this.gameObject.SetActive(false);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.FRIEND_TAB_CLOSE, new object[] { });
        }
        ResetTweens();
    }

    private void OpenLevel1Node()
    {
        // 恢复一级节点初始位置
        rootNode.transform.parent.localPosition = Vector3.zero;
        rootNode.transform.localPosition = new Vector3(rootEndPosX, 0, 0);
        level1Node.transform.localPosition = new Vector3(lv1StartPosX, 0f, 0f);

        openLevel1 = TweenPosition.Begin(level1Node.gameObject, 0.1f, new Vector3(lv1EndPosX, 0, 0));
        openLevel1.SetOnFinished(OnTweenFinished);

        //background
        cover_bg.alpha = 0.1f;
        TweenAlpha.Begin(cover_bg.gameObject, 0.1f, 0.5f, 0f);
    }

    private void OpenLevel2Node()
    {
        // 恢复二级节点初始位置
        level2Node.alpha = 0f;
        rootNode.transform.localPosition = new Vector3(rootEndPosX, 0, 0);
        level2Node.transform.localPosition = new Vector3(lv2StartPosX, 0f, 0f);

        openLevel2 = TweenPosition.Begin(level2Node.gameObject, 0.2f, new Vector3(lv2EndPosX, 0, 0));
        TweenAlpha.Begin(level2Node.gameObject, 0.2f, 1f, 0f);
        openLevel2.SetOnFinished(OnTweenFinished);
    }

    private void OpenLevel2SubNode()
    {
        // A level-2 open still running is settled first so level2Node holds its end position while
        // the sub node animates.
        if (openLevel2 != null)
        {
            openLevel2.SetEndToCurrentValue();
            openLevel2 = null;
        }

        // 恢复二级节点初始位置
        level2SubNode.alpha = 0f;
        rootNode.transform.localPosition = new Vector3(rootEndPosX, 0, 0);
        level2Node.transform.localPosition = new Vector3(lv2EndPosX, 0f, 0f);
        level2SubNode.transform.localPosition = new Vector3(lv2SubStartPosX, 0f, 0f);

        openLevel2Sub = TweenPosition.Begin(level2SubNode.gameObject, 0.2f, new Vector3(lv2SubEndPosX, 0, 0));
        TweenAlpha.Begin(level2SubNode.gameObject, 0.2f, 1f, 0f);
        openLevel2Sub.SetOnFinished(OnTweenFinished);
    }

    private void CloseAllView()
    {
        // 恢复节点初始位置
        rootNode.transform.localPosition = new Vector3(rootEndPosX, 0, 0);
        level1Node.transform.localPosition = new Vector3(lv1EndPosX, 0f, 0f);
        level2Node.transform.localPosition = new Vector3(lv2EndPosX, 0f, 0f);

        closeAll = TweenPosition.Begin(rootNode.gameObject, 0.2f, new Vector3(rootStartPosX, 0, 0));

        //background
        cover_bg.alpha = 0.5f;
        TweenAlpha.Begin(cover_bg.gameObject, 0.2f, 0.1f, 0f);

        closeAll.SetOnFinished(OnTweenFinished);
    }
    #endregion
}
