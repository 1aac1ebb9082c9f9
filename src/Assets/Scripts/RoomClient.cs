/*
 * Runs the in-room side of a socket session. ProcessCmd turns incoming room notices into handler
 * calls, C# events or NotificationCenter posts, and the public methods send player actions through
 * the shared WebSocketClient, most as PLAYER_ROOM_UPDATE dictionaries keyed by action. A ping loop
 * driven by Update runs between OnJoinRoom and either OnLeaveRoom or OnRoomResult. Only the room
 * master pings, and each ping waits for OnBall to re-arm it. Awake must fill _client before Start
 * subscribes to its room result.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class RoomClient : MyWebSocket
{
    /// <summary>
    /// Filled lazily by the instance getter through a scene search.
    /// </summary>
    private static RoomClient _instance;

    public event Action onJoinRoom;

    public event Action onJoinRoomSecPart;

    public event Action onLeaveRoom;

    public event Action<int> onRoomSkill;

    public event Action<int, int[], int[], float[]> onRoomSkillEntity;

    /// <summary>
    /// Set by OnRoomResult and cleared again by OnJoinRoom.
    /// </summary>
    public bool hasResult;
    /// <summary>
    /// Seconds since the last ping reply, compared against BALL_INTERVAL.
    /// </summary>
    private float ballTimer;
    public const float BALL_INTERVAL = 1.05f;
    /// <summary>
    /// True while the next ping is due. Ball clears it and OnBall sets it, so only one ping is
    /// outstanding at a time.
    /// </summary>
    private bool catchBall;
    private string colorStr;
    private WebSocketClient _client;
    /// <summary>
    /// Gates the whole ping loop. It is on from join until leave or result.
    /// </summary>
    private bool throwBallActive;

    public static RoomClient instance
    {
        get
        {
            // Unity's == treats a destroyed object as null, so the scene search runs again after
            // destruction.
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<RoomClient>();
            }

            return _instance;
        }
    }

    public override void Awake()
    {
        base.Awake();
        _client = WebSocketClient.instance;
    }

    void Start()
    {
        _client.onRoomResult += OnRoomResult;
    }

    private void Ball()
    {
        try
        {
            // Stamps the ping with the local clock in whole seconds.
            _client.SendMsg(SocketCmd.CLIENT_PING, (uint)(System.DateTime.Now.Ticks / TimeSpan.TicksPerSecond));
            // Reached only if SendMsg did not throw. After a failure catchBall stays true and the
            // timer stays over the interval, so Update retries on the next frame.
            catchBall = false;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    internal override void OnBall()
    {
        // A reply restarts the count, so the next ping goes out just over 1.05 s later.
        catchBall = true;
        ballTimer = 0f;
    }

    public override void Update()
    {
        // With 0.5 s frames the timer reads 0.5, 1.0 and then 1.5, and the ping is sent on the
        // third frame.
        if (catchBall && throwBallActive && RoomData.isRoomMaster)
        {
            ballTimer += Time.deltaTime;
            // The timer is not reset here. Ball clears catchBall, which stops accumulation until
            // OnBall resets the timer.
            if (ballTimer > BALL_INTERVAL)
            {
                Ball();
            }
        }
    }

    public void ProcessCmd(MsgData msgData)
    {
        if (msgData.cmd == SocketCmd.NOTICE_ROOM_JOIN)
        {
            // The join payload is read as an object map because look_at goes through
            // Convert.ToInt32. The other notices are read as string maps.
            OnJoinRoom(((JToken)msgData.data).ToObject<IDictionary<string, System.Object>>());
        }
        else if (msgData.cmd == SocketCmd.NOTICE_ROOM_LEAVE)
        {
            OnLeaveRoom(((JToken)msgData.data).ToObject<IDictionary<string, string>>());
        }
        else if (msgData.cmd == SocketCmd.NOTICE_ROOM_SKILL)
        {
            // The payload is parsed only when a listener exists.
            if (onRoomSkill != null)
            {
                var dic = ((JToken)msgData.data).ToObject<IDictionary<string, string>>();
                onRoomSkill(Convert.ToInt32(dic["id"]));
            }
        }
        else if (msgData.cmd == SocketCmd.NOTICE_ROOM_SKILL_ENTITY)
        {
            OnRoomSkillEntiry(msgData.data);
        }
        else if (msgData.cmd == SocketCmd.NOTICE_ROOM_GIFT)
        {
            var dic = ((JToken)msgData.data).ToObject<IDictionary<string, string>>();
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_GIFT_WORDS, dic);
        }
    }

    public void OnRoomSkillEntiry(System.Object data)
    {
        if (onRoomSkillEntity != null)
        {
            var dic = ((JToken)data).ToObject<IDictionary<string, System.Object>>();
            // skillTargets and id are read without a check. Only troopList and parameters are
            // tested for presence.
            int[] IDs = DataParser.ToObject<int[]>(dic["skillTargets"]);
            int[] troops = null;
            float[] parameters = null;
            int playerID = Convert.ToInt32(dic["id"]);

            if (dic.ContainsKey("troopList"))
            {
                troops = DataParser.ToObject<int[]>(dic["troopList"]);
            }
            else
            {
                troops = null;
            }

            if (dic.ContainsKey("parameters"))
            {
                parameters = DataParser.ToObject<float[]>(dic["parameters"]);
            }
            // troops and parameters arrive as null when their keys are absent.
            onRoomSkillEntity(playerID, IDs, troops, parameters);
        }
    }

    public void ChangeTroops(int[] IDs, int[] reviveIDs, Dictionary<int, int> customs)
    {
        var dic = new Dictionary<string, System.Object>();
        // Null or empty inputs are left out, so the message carries no key for them.
        if (IDs != null && IDs.Length > 0)
        {
            dic["troops"] = IDs;
        }
        if (reviveIDs != null && reviveIDs.Length > 0)
        {
            dic["revivers"] = reviveIDs;
        }
        if (customs != null && customs.Count > 0)
        {
            var a = new int[customs.Count];
            int i = 0;
            foreach (var pair in customs)
            {
                var id = pair.Key;
                // Level is capped at 15 to fit the low 4 bits, and the id sits above them. For
                // example, id 7 with level 20 gives 7<<4 | 15 = 127.
                var level = Mathf.Min(pair.Value, 15);
                a[i++] = id << 4 | level;
            }
            dic["custom"] = a;
        }
        _client.SendMsg(SocketCmd.PLAYER_ROOM_UPDATE, dic);
    }

    public void SelectTroop(int troopID, int time, long ping)
    {
        _client.SendMsg(SocketCmd.PLAYER_ROOM_UPDATE, new Dictionary<string, System.Object>
        {
            {"select", troopID },
            {"time", time },
            {"ping", ping }
        },
        success =>
        {
            // On a failed send the connection is dropped with CONNECT_TIMEOUT. The callback
            // returns true either way.
            if (!success)
            {
                _client.Disconnect(MyCloseStatusCode.CONNECT_TIMEOUT);
            }
            return true;
        });
    }

    public void UpdateHPs(int[] HPs)
    {
        _client.SendMsg(SocketCmd.PLAYER_ROOM_UPDATE, new Dictionary<string, System.Object>
        {
            {"hp", HPs}
        });
    }

    public void RoomChat(int channelID, string msg)
    {
        // Messages that match the emoji pattern are sent unchanged, with no BBCode cleaning and no
        // color.
        if (!IngamePage.EMOJI_PATTERN.IsMatch(msg))
        {
            if (MyUtils.CheckBBCode(msg))
            {
                msg = MyUtils.ClearSuspectedBBCode(msg);
            }

            if (colorStr != null)
            {
                int i = msg.IndexOf(':');
                if (i < 0)
                {
                    msg = string.Format("[{0}]{1}[-]", colorStr, msg);
                }
                else
                {
                    // Text up to and including the first colon stays uncolored. For example,
                    // "Bob:hi" with color "ff0000" becomes "Bob:[ff0000]hi[-]", while "hi" alone
                    // becomes "[ff0000]hi[-]".
                    msg = string.Format("{0}[{1}]{2}[-]", msg.Substring(0, i + 1), colorStr, msg.Substring(i + 1, msg.Length - i - 1));
                }
            }
        }

        _client.SendMsg(SocketCmd.PLAYER_ROOM_CHAT, new Dictionary<string, System.Object>
        {
            {"msg", msg },
            {"channel", channelID }
        });
    }

    public void Like(int targetId)
    {
        _client.SendMsg(SocketCmd.PLAYER_ROOM_LIKE, targetId);
    }

    public void ChangeMaster()
    {
        // The value is null, so only the key's presence carries the request.
        _client.SendMsg(SocketCmd.PLAYER_ROOM_UPDATE, new Dictionary<string, System.Object>
        {
            {"master", null }
        });
    }

    public void HeroSkill(Func<bool, bool> onComplete = null)
    {
        _client.SendMsg(SocketCmd.PLAYER_ROOM_UPDATE, new Dictionary<string, System.Object>
        {
            {"skill", null }
        }, onComplete);
    }

    public void SyncSkillEntity(int playerID, int[] IDs, float[] parameters)
    {
        _client.SendMsg(SocketCmd.PLAYER_ROOM_UPDATE, new Dictionary<string, System.Object>
        {
            {"id", playerID },
            {"skillTargets", IDs},
            {"parameters", parameters }
        });
    }

    public void ManualTroop(int troopId, uint[] pos, bool once = false)
    {
        _client.SendMsg(SocketCmd.PLAYER_ROOM_UPDATE, new Dictionary<string, System.Object>
        {
            {"id", troopId },
            {"manual", pos },
            {"once", once }
        });
    }

    public void CheatMoney()
    {
        // Adds a fixed amount of 25.
        _client.SendMsg(SocketCmd.PLAYER_ROOM_UPDATE, new Dictionary<string, System.Object>
        {
            {"money", 25 }
        });
    }

    public void TroopSkillSwitch(int troopID, bool isOn)
    {
        _client.SendMsg(SocketCmd.PLAYER_ROOM_UPDATE, new Dictionary<string, System.Object>
        {
            {"ts", troopID },
            {"ts_on", isOn }
        });
    }

    public void TroopSkillTrigger(int troopID)
    {
        _client.SendMsg(SocketCmd.PLAYER_ROOM_UPDATE, new Dictionary<string, System.Object>
        {
            {"ts_trigger", troopID }
        });
    }

    public void OnJoinRoom(IDictionary<string, System.Object> data)
    {
        if (data != null && data.ContainsKey("look_at"))
        {
            // When look_at is missing, the else branch sets the target to 0.
            Singleton<RoomData>.Instance.look_target_id = Convert.ToInt32(data["look_at"]);
        }
        else
        {
            Singleton<RoomData>.Instance.look_target_id = 0;
        }
        hasResult = false;
        ballTimer = 0f;
        // Re-arms the ping loop. The first ping goes out once BALL_INTERVAL passes after joining.
        catchBall = true;
        throwBallActive = true;
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.JOIN_ROOM);
        if (onJoinRoom != null)
        {
            onJoinRoom();
        }
        if (onJoinRoomSecPart != null)
        {
            // Raised after onJoinRoom, so its handlers run after every onJoinRoom handler.
            onJoinRoomSecPart();
        }
        Loading.Hide();
        // The chat color is recomputed on each join, so the buff's expiry is checked only at that
        // moment.
        _createChatColor();
    }

    private void OnLeaveRoom(IDictionary<string, string> data)
    {
        // Leave notices for other players are ignored. Only this player's own name stops the ping
        // loop.
        if (data["name"] != Singleton<RoomData>.Instance.name)
        {
            return;
        }

        catchBall = false;
        throwBallActive = false;
        if (onLeaveRoom != null)
        {
            onLeaveRoom();
        }
    }

    private void OnRoomResult()
    {
        catchBall = false;
        throwBallActive = false;
        hasResult = true;
    }

    private void _createChatColor()
    {
        colorStr = null;
        var buffStatus = Singleton<PlayerData>.Instance.GetBuffer("chatpaint");
        // A missing or expired buff leaves colorStr null, and RoomChat then sends uncolored text.
        if (buffStatus == null || buffStatus.expireTime < Singleton<ServerData>.Instance.Now)
        {
            return;
        }
        var prop = Singleton<ChatPaintConfig>.Instance.GetChatPaintProperty(buffStatus.id);
        if (prop != null)
        {
            colorStr = prop.color;
        }
    }
}
