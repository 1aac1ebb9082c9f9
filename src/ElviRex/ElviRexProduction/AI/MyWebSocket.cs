/*
 * Keeps one WebSocket connection to a game server and turns its traffic into calls on Unity's main
 * thread. Connect opens the socket on a pool thread. Library events are queued under eventLock and
 * drained in Update, where ReadMsg unpacks packets, answers pings and hands MsgData to
 * OnReadMsgData and the subclass hook OnProcessCmd. SendMsg tags requests with a cid in 1..65535
 * and stores a pooled ServerCallback, which is resolved by a matching reply or by a 10-second
 * timeout. ConnectionCheck pings every 5 seconds and closes the socket after 12 seconds without a
 * pong, and OnDisconnect decides between reconnecting and reporting failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Net;

public class MyWebSocket : MonoBehaviour
{
    public enum MyCloseStatusCode : ushort
    {
        Normal = 1000,
        Away = 1001,
        ProtocolError = 1002,
        UnsupportedData = 1003,
        Undefined = 1004,
        NoStatus = 1005,
        Abnormal = 1006,
        InvalidData = 1007,
        PolicyViolation = 1008,
        TooBig = 1009,
        MandatoryExtension = 1010,
        ServerError = 1011,
        TlsHandshakeFailure = 1015,
        /// <summary>
        /// Codes from here up never trigger an automatic reconnect, because OnDisconnect only
        /// retries for non-Normal codes below 4000.
        /// </summary>
        APPLICATION_CODE = 4000, // 应用程序号码
        INACTIVE_TIMEOUT = 4001, // 有效性包检查超时
        SELF_KICK = 4002, // 玩家离开游戏
        DATA_INVALID = 4003, // 数据无效
        PLAYER_BAN = 4004, // 玩家被禁
        SESSION_FAILED = 4005, // 游戏会话不匹配
        SERVER_KICK = 4007, // 服务器主动断开
        SERVER_CLOSE = 4008, // 服务器关闭
        ERROR_PLAYER_CHEAT = 4009, // 玩家作弊
        ERROR_VERSION = 4010, // 版本错误
        CONNECT_TIMEOUT = 4011, // 连接超时
    }

    public event Action onConnect;
    public event Action onConnectClosed;
    public event Action<ushort> onConnectFailed;
    
    // 在收到数据时通知监听
    public event Action<MsgData> onUpdateData;

    /// <summary>
    /// Size of the pings window; IsPingSlow needs this many samples before it can report slow.
    /// </summary>
    private const int MAX_NUM_PING = 3;

    public static int PING_SLOW_MS = 500;

    /// <summary>
    /// Last round trip in milliseconds; it is also sent with each DoPing.
    /// </summary>
    public long ping;
    /// <summary>
    /// Stored in DateTime ticks (100 ns each), not milliseconds, because ConnectionCheck compares
    /// it with DateTime.Now.Ticks.
    /// </summary>
    public long lastPong;
    public Queue<long> pings = new Queue<long>(MAX_NUM_PING);

    protected WebSocket wsocket;
    private DateTime connectStart;
    private bool isConnecting;
    /// <summary>
    /// Retries left; each Reconnect decrements it, and each OnOpen restores it to
    /// GlobalConfig.MAX_RECONNECT.
    /// </summary>
    private int reconnectCount = GlobalConfig.MAX_RECONNECT;
    public bool IsConnected { get; private set; }

    /// <summary>
    /// Last cid handed out; it cycles through 1..65535.
    /// </summary>
    private long callbackIndex;
    /// <summary>
    /// Socket events are parked here under eventLock and run in Update on Unity's main thread.
    /// </summary>
    private Queue<Action> eventQueue = new Queue<Action>();
    private readonly object eventLock = new object();
    /// <summary>
    /// Scratch list of timed-out cids, removed after the scan because callbackDict cannot change
    /// while it is being enumerated.
    /// </summary>
    private dfList<long> self_cid_buffer = dfList<long>.Obtain();

    private Dictionary<long, ServerCallback> callbackDict = new Dictionary<long, ServerCallback>();

    /// <summary>
    /// Reused for every SendMsg, so Send must serialize it before the next send overwrites cmd, cid
    /// and data.
    /// </summary>
    private SocketMsg socketMsg = new SocketMsg(default(SocketCmd), null, 0);

    [NonSerialized]
    public bool debugSendLog;

    [NonSerialized]
    public bool debugReadLog;

    [NonSerialized]
    public bool debugUI;

    protected string myName;

    private string serverUrl;
    /// <summary>
    /// Sent as cookies on each Connect, with values URI-escaped.
    /// </summary>
    protected Dictionary<string, string> arges = new Dictionary<string, string>();

    #region cookies

    /// <summary>
    /// Reads the library's non-public _tcpClient field by reflection and returns the remote
    /// endpoint as address:port text. It returns null when disconnected or when the client or its
    /// socket is missing.
    /// </summary>
    public string GetServerHost()
    {
        if (!IsConnected || wsocket == null)
            return null;
        
        FieldInfo _tcpClient = wsocket.GetType().GetField("_tcpClient", BindingFlags.NonPublic | BindingFlags.Instance);
        TcpClient tc =  (TcpClient)_tcpClient.GetValue(wsocket);
        if (tc == null)
            return null;

        Socket client = tc.Client;
        if (client == null)
            return null;
        
        var endpoint = client.RemoteEndPoint.ToString();
        return endpoint;
    }
    
    #endregion

    #region MonoBehaviour

    public virtual void Awake() 
    {       
        myName = GetType().FullName;
        // ConnectionCheck runs at once and then every 5 seconds.
        InvokeRepeating("ConnectionCheck", 0f, 5f);
    }

    private void ConnectionCheck()
    {
        if (IsConnected)
        {
            // At 10,000 ticks per millisecond this is 12 seconds since the last pong, or since
            // OnOpen, which seeds lastPong.
            if (DateTime.Now.Ticks - lastPong > 12 * 1000 * 10000L)
            {
                Disconnect(MyCloseStatusCode.INACTIVE_TIMEOUT);
            }
            else
            {
                DoPing();
            }
        }
    }

    public virtual void Update()
    {
        if (isConnecting)
        {
            // A connect that has not reached OnOpen within 10 seconds is handled as a close with
            // CONNECT_TIMEOUT, which takes the failure branch of OnDisconnect.
            if ((DateTime.Now - connectStart).TotalSeconds > 10)
            {
                Debug.LogWarning("ws connect time out");
                Disconnect(MyCloseStatusCode.CONNECT_TIMEOUT);
                OnDisconnect((ushort) MyCloseStatusCode.CONNECT_TIMEOUT, MyCloseStatusCode.CONNECT_TIMEOUT.ToString());
            }
        }

        lock (eventLock)
        {
            // Monitor locks are reentrant, so an event that queues another on this thread does not
            // deadlock; the new event runs in the same drain.
            while (eventQueue.Count > 0)
            {
                eventQueue.Dequeue()();
            }
        }

        self_cid_buffer.Clear();
        var itor = callbackDict.GetEnumerator();
        while (itor.MoveNext())
        {
            var scb = itor.Current.Value;
            // A request unanswered for 10 seconds gets callback(false), its loading indicator
            // hidden and its ServerCallback returned to the pool; its key is removed after the
            // loop.
            if (DateTime.Now.Ticks - scb.timestamp > 10 * 1000 * 10000L)
            {
                scb.callback(false);
                if (scb.loadingVisible)
                    Loading.Hide();
                self_cid_buffer.Add(itor.Current.Key);
                itor.Current.Value.Release ();
            }
        }

        for (int i = 0; i < self_cid_buffer.Count; i++)
        {
            callbackDict.Remove(self_cid_buffer[i]);
        }
    }

    private void OnApplicationQuit()
    {
        Disconnect(MyCloseStatusCode.Normal);
    }

    #endregion

    #region websocket event
    
    private void QueueEvent(Action evt)
    {
        lock (eventLock)
        {
            eventQueue.Enqueue(evt);
        }
    }

    protected void Connect(string url)
    {
        serverUrl = url;
        Connect();
    }
    
    private void Connect()
    {
        // Does nothing while a connect is pending or open. A new WebSocket is built on each call
        // because OnDisconnect drops the old one.
        if (isConnecting || IsConnected)
        {
            return;
        }

        var ws = new WebSocket(serverUrl);
        ws.Compression = CompressionMethod.Deflate;
        ws.OnOpen += OnOpen;
        ws.OnClose += OnClose;
        ws.OnError += OnError;
        ws.OnMessage += OnMessage;
        wsocket = ws;

        if (debugReadLog)
            Debug.Log(myName+"=>Connect " + wsocket.Url.AbsoluteUri);

        foreach (var cookie in arges)
        {
            wsocket.SetCookie(new Cookie(cookie.Key, Uri.EscapeDataString(cookie.Value)));
        }

        // Connect blocks, so it runs on a thread pool thread; its outcome arrives through OnOpen
        // or OnClose.
        System.Threading.ThreadPool.QueueUserWorkItem(_ => ws.Connect()); // ConnectAsync 用 BeginInvoke, .NET 上不支持

        connectStart = DateTime.Now;
        // Update measures the 10-second connect timeout from connectStart while isConnecting is
        // set.
        isConnecting = true;
    }

    public void Disconnect(MyCloseStatusCode code = MyCloseStatusCode.Normal)
    {
        // Only an open socket is closed; the OnClose event it raises drives cleanup through
        // OnDisconnect.
        if (!IsConnected)
        {
            return;
        }

        wsocket.Close((ushort)code);
        if (debugReadLog)
            Debug.Log(myName+"=>Disconnect");
    }

    private IEnumerator Reconnect()
    {
        // Runs as a coroutine started by OnDisconnect after the connection state has been cleared,
        // so Connect's guard lets the new attempt through.
        yield return new WaitForSeconds(0.1f);
        reconnectCount--;
        Connect();
        if (debugReadLog)
            Debug.Log(myName+"=>Reconnect: "+reconnectCount);
    }

    private void OnOpen(object sender, EventArgs e)
    {
        IsConnected = true;
        isConnecting = false;
        // Seeds lastPong so ConnectionCheck's 12-second window starts at open.
        lastPong = DateTime.Now.Ticks;
        reconnectCount = GlobalConfig.MAX_RECONNECT;
        if (debugReadLog)
            Debug.Log(myName+"=>OnOpen, Compression: "+wsocket.Compression);

    }

    private void OnError(object sender, ErrorEventArgs e)
    {
        if (debugReadLog)
            Debug.LogError(myName+"=>OnError: Exception="+e.Exception+" Message="+e.Message);
    }

    private void OnClose(object sender, CloseEventArgs e)
    {
        if (debugReadLog)
            Debug.Log(myName+"=>OnClose: Reason=" + e.Reason + " Code=" + e.Code + " WasClean=" + e.WasClean);
        // IsConnected drops at once so SendMsg and Disconnect stop using the socket; the rest of
        // the cleanup runs later on the main thread.
        IsConnected = false;
        QueueEvent(() => { OnDisconnect(e.Code, e.Reason); });
    }

    private void OnMessage(object sender, MessageEventArgs e)
    {
        // Text frames go to ReadMsg(string), which throws NotSupportedException; binary frames are
        // passed on as RawData.
        if (!string.IsNullOrEmpty(e.Data))
        {
            QueueEvent(() => { ReadMsg(e.Data); });
        }
        else
        {
            QueueEvent(() => { ReadMsg(e.RawData); });
        }
    }

    private void OnDisconnect(ushort code, string reason)
    {
        MyCloseStatusCode statusCode = (MyCloseStatusCode)code;
        // Unhooks the handlers so a late event from the old socket cannot reach this object.
        if (wsocket != null)
        {
            wsocket.OnOpen -= OnOpen;
            wsocket.OnClose -= OnClose;
            wsocket.OnError -= OnError;
            wsocket.OnMessage -= OnMessage;            
        }
        
        wsocket = null;
        isConnecting = false;
        IsConnected = false;

        if (onConnectClosed != null)
        {
            onConnectClosed();
        }

        // The cheat code never retries. A non-Normal code below 4000 with retries left reconnects,
        // and anything else reports failure with an alert. For example, Abnormal (1006) with
        // reconnectCount 2 retries, while INACTIVE_TIMEOUT (4001) fails and shows the alert for
        // 4001 or the generic reconnect text.
        if (statusCode == MyCloseStatusCode.ERROR_PLAYER_CHEAT)
        {
            Loading.Reset();
            if (onConnectFailed != null)
            {
                onConnectFailed(code);
            }
        }
        else if (statusCode!= MyCloseStatusCode.Normal && (ushort)statusCode< (ushort)MyCloseStatusCode.APPLICATION_CODE && reconnectCount > 0)
        {
            StartCoroutine(Reconnect());
            Loading.Hide();
        }
        else
        {
            Loading.Reset();
            if (onConnectFailed != null)
            {
                onConnectFailed(code);
            }

            if (statusCode != MyCloseStatusCode.Normal)
            {
                if (statusCode == MyCloseStatusCode.PLAYER_BAN)
                {
                    string message = Localization.Get("account-be-ban");
                    int banTime = 0;
                    // The close reason is parsed as the ban time; banTime stays 0 if it is not an
                    // integer.
                    int.TryParse(reason, out banTime);
                    Alert.Init(message, null, null, banTime);
                }
                else if (statusCode == MyCloseStatusCode.ERROR_VERSION)
                {
                    Alert.Init(Localization.Get("account-version"));
                }
                else if (statusCode == MyCloseStatusCode.CONNECT_TIMEOUT)
                {
                    Alert.Init(Localization.Get("connect-timeout"),
                        () => Singleton<NotificationCenter>.Instance.Notify(NotificationID.WEBSOCKET_CONNECT_TIME_OUT));
                }
                else if(statusCode != MyCloseStatusCode.SESSION_FAILED)
                {
                    // When Alert.Init(code) returns null, the generic reconnect alert is shown
                    // instead.
                    if (Alert.Init((int) code) == null)
                        Alert.Init(Localization.Get("reconnect"));
                }
            }
        }
        
        if (debugReadLog)
            Debug.Log(myName+"=>OnDisconnect: " + code + ", " + reason);

    }

    #endregion

    #region ping

    private void DoPing()
    {
        try
        {
            // Payload is [send time in ms, last ping]; OnPong later reads element 0 of the
            // PLAYER_PING reply as the send time.
            var playerPingSocketMsg = new SocketMsg(SocketCmd.PLAYER_PING, new[] {DateTime.Now.Ticks/10000L, ping});
            byte[] msg = playerPingSocketMsg.Serialize();
            wsocket.Send(msg);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    //有三次大于500毫秒的Ping认为Ping超时 为了减少抖动时误判
    public bool IsPingSlow()
    {
        // Reports slow only when the window is full and every sample is at least PING_SLOW_MS. For
        // example, [600, 450, 700] is not slow, but [600, 520, 700] is.
        if (pings.Count < MAX_NUM_PING)
            return false;

        foreach (var ping in pings)
        {
            if (ping<PING_SLOW_MS)
            {
                return false;
            }
        }
        
        return true;
    }


    private void OnPong(long data)
    {
        try
        {
            DateTime pongTime = DateTime.Now;
            // Round trip in ms: sent at 1,000,000 ms and answered at 1,000,120 ms gives a ping of
            // 120.
            ping = pongTime.Ticks/10000L - data;
            lastPong = pongTime.Ticks;
            // Keeps only the latest MAX_NUM_PING samples.
            if (pings.Count >= MAX_NUM_PING)
            {
                pings.Dequeue();
            }
            pings.Enqueue(ping);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    internal virtual void OnBall()
    {

    }

    #endregion

    #region send & read

    protected void OnInit()
    {
        if (debugReadLog)
            Debug.Log(myName+"=>OnInit");

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.LOGIN);
        if (onConnect != null)
        {
            onConnect();
        }

        Tracking.ProfileSignIn(Singleton<PlayerData>.Instance.id.ToString());

        MyTracking.instance.Login(Singleton<PlayerData>.Instance.id, BuildSettings.instance.Channel, AccountData.Device, AccountData.Account, Singleton<AccountData>.Instance.info, BraneVioConfig.GetString("ip", string.Empty), Singleton<PlayerData>.Instance.country, Singleton<PlayerData>.Instance.isNew, Singleton<MyABTest>.Instance.tag);
    }

    internal void SendMsg(SocketCmd cmd, object data = null, Func<bool, bool> callback = null, bool loadingVisible = false)
    {
        // While disconnected, the message is dropped and the callback is never stored or invoked.
        if (!IsConnected)
        {
            return;
        }

        socketMsg.cmd = cmd;
        if (callback != null)
        {
            // Wraps within 1..65535: 65534 becomes 65535, and 65535 becomes 1. This keeps cid 0
            // for messages that expect no reply tracking.
            callbackIndex = callbackIndex % ushort.MaxValue + 1;
            socketMsg.cid = (ushort)callbackIndex;
            var scb = ServerCallback.Obtain ();
            scb.Init(DateTime.Now.Ticks, callback, loadingVisible);
            callbackDict[callbackIndex] = scb;
        }
        else if (loadingVisible)
        {
            // A request that only shows loading still gets a cid, so Loading.Hide(cid) in
            // OnReadMsgData can match the Loading.Show below.
            callbackIndex = callbackIndex % ushort.MaxValue + 1;
            socketMsg.cid = (ushort)callbackIndex;
        }
        else
        {
            socketMsg.cid = 0;
        }

        if (loadingVisible)
        {
            Loading.Show(callbackIndex);
        }
        
        socketMsg.data = data;
        Send (socketMsg);
    }

    protected virtual void Send(SocketMsg socketMsg)
    {
        byte[] msg = socketMsg.Serialize();
        if (debugSendLog)
            Debug.Log(myName + " => SendMsg: " + socketMsg.cmd + ", " + JsonConvert.SerializeObject(socketMsg.data));

        try
        {
            wsocket.Send(msg);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // 统一处理所有消息ID
    protected void ReadMsg(byte[] msg)
    {
        SocketMsg ms;
        try
        {
            ms = SocketMsg.Unpack(msg);
        }
        catch (Exception e)
        {
            Debug.LogWarning(myName+" <x ReadMsg: Invalid msg");
            Debug.LogException(e);
            return;
        }

        // Server keepalive: the raw packet is sent back unchanged.
        if (ms.cmd == SocketCmd.NOTICE_PING)
        {
            try
            {
                wsocket.Send(msg);
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
            return;
        }

        if (ms.cmd == SocketCmd.PLAYER_PING)
        {
            OnPong(ms.Deserialize<long[]>()[0]);
            return;
        }

        if (ms.cmd == SocketCmd.PLAYER_BALL)
        {
            OnBall();
            return;
        }

        if (debugReadLog)
        {
            string cmdInfo = myName + " <= ReadMsg: " + ms.cmd + ", ";
            try
            {
                var data = ms.Deserialize<IDictionary>();
                var content = cmdInfo + JsonConvert.SerializeObject(data);
                Debug.Log(content);
            }
            catch (JsonSerializationException)
            {
                // When the payload does not deserialize as a dictionary, it is logged as
                // \x-prefixed hex bytes.
                string error = @"\x"+BitConverter.ToString((byte[])ms.data).Replace("-", @"\x");
                Debug.LogError(cmdInfo+error);
            }
        }

        MsgData msgData;
        try
        {
            msgData = ms.Deserialize<MsgData>();
            // cid and cmd come from the outer packet and override any values in the payload.
            msgData.cid = ms.cid;
            msgData.cmd = ms.cmd;
        }
        catch (Exception e)
        {
            byte[] data = (byte[])ms.data;
            // Logs the payload as ASCII, skipping its first byte.
            Debug.LogWarning(myName+" <x ReadMsg: Invalid msg "+Encoding.ASCII.GetString(data, 1, data.Length-1));
            Debug.LogException(e);
            return;
        }

        OnReadMsgData(msgData);
    }

    private void ReadMsg(string msg)
    {
        throw new NotSupportedException();
    }

    protected void OnReadMsgData(MsgData msgData)
    {
        if (msgData == null)
        {
            return;
        }
        
        //错误包
        if (msgData.cmd == SocketCmd.ERROR)
        {
            // Returns before the callback lookup, so a pending callback for this cid is resolved
            // only by the timeout in Update.
            Debug.LogError(msgData.error);
            return;
        }

        // On success, listeners and OnProcessCmd see the data, and an exception in OnProcessCmd is
        // logged so the callback handling below still runs. On error, only ErrorSpecialHandler
        // sees it.
        if (string.IsNullOrEmpty (msgData.error)) {
            //数据包
            if (onUpdateData != null) {
                onUpdateData(msgData);
            }
            try {
                OnProcessCmd (msgData);
            } catch (Exception e) {
                Debug.LogErrorFormat ("handle cmd {0} err {1}", msgData.cmd, e);
            }
        } else {
            ErrorSpecialHandler(msgData.error);
        }
        bool suppressGlobalError = false;
        // A true return from the callback suppresses the global error alert. Loading.Hide runs for
        // any nonzero cid, including requests that only show loading.
        if (msgData.cid>0) {
            if (callbackDict.ContainsKey(msgData.cid)) {
                bool noError = string.IsNullOrEmpty(msgData.error);
                suppressGlobalError = callbackDict[msgData.cid].callback(noError);
                callbackDict[msgData.cid].Release ();
                callbackDict.Remove(msgData.cid);
            }
            Loading.Hide(msgData.cid);
        }

        if (!suppressGlobalError && !string.IsNullOrEmpty(msgData.error)) {
            Alert.InitFromServer(msgData.error, null, null, 0);
        }
    }

    /// <summary>
    /// Subclass hook, called only for messages without an error.
    /// </summary>
    protected virtual void OnProcessCmd(MsgData msgData)
    {

    }

    protected virtual void ErrorSpecialHandler(string error)
    {
        
    }

    #endregion
}
