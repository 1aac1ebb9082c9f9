// Stand-in for the game's server and account service, on one port of 127.0.0.1: the WebSocket that WebSocketClient
// and RoomClient talk through (SocketMsg frames, MsgData replies) and the account service's HTTP calls (CloudNet).
// It answers from its data folder (login/*.json merged into the login reply, replies/<CMD>.json, serverpath.json with
// "$server" for its own address and "$port" for its port, accounts.json, codes.json: the verification code each address
// receives, files/ served as they are) and computes no game rules. It prints each request; a line "CMD {json}" on its
// input pushes that message to the client, "CLOSE code reason" closes the connection with that code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class GameServer
{
    readonly HttpListener listener = new HttpListener();
    readonly string data, address, port;
    readonly List<JObject> accounts;
    readonly JObject codes;
    WebSocket client;
    readonly List<(string cmd, int cid, string json)> requests = new List<(string, int, string)>();
    readonly Dictionary<string, string> nextReply = new Dictionary<string, string>();

    public static void Main(string[] args)
    {
        GameServer server = Start(int.Parse(args[0]), args[1]);
        Console.WriteLine("serving on " + server.address);
        for (string line; (line = Console.ReadLine()) != null;)
        {
            string[] parts = line.Trim().Split(' ', 3);
            try
            {
                if (parts[0] == "CLOSE") server.Close(ushort.Parse(parts[1]), parts.Length > 2 ? parts[2] : "");
                else if (parts[0] != "") server.Push(parts[0], line.Trim().Substring(parts[0].Length));
            }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }
    }

    GameServer(int port, string data)
    {
        this.data = data;
        this.port = port.ToString();
        address = "127.0.0.1:" + port;
        accounts = JArray.Parse(File.ReadAllText(Path.Combine(data, "accounts.json"))).Cast<JObject>().ToList();
        codes = JObject.Parse(File.ReadAllText(Path.Combine(data, "codes.json")));
        listener.Prefixes.Add("http://" + address + "/");
        listener.Prefixes.Add("http://localhost:" + port + "/"); // the server list's second server
    }

    public static GameServer Start(int port, string dataFolder)
    {
        var server = new GameServer(port, dataFolder);
        server.listener.Start();
        Task.Run(server.Listen);
        return server;
    }

    public void Stop() { listener.Stop(); }

    // what the client sent but pings: each request (command name, cid, JSON) and each connection ("connect", its cookies)
    public List<(string cmd, int cid, string json)> Requests
    {
        get { lock (requests) return new List<(string, int, string)>(requests); }
    }

    // for a test: the reply body to the next request of a command, instead of its data file (PLAYER_LOGIN: a part of the next login)
    public void NextReply(string cmd, string json)
    {
        lock (requests) nextReply[cmd] = json;
    }

    async Task Listen()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            if (context.Request.IsWebSocketRequest) _ = Serve(context);
            else _ = Task.Run(() => Answer(context));
        }
    }

    // the pushed message: a server command (e.g. NOTICE_MESSAGE) with its MsgData body ({data, playerData, ...})
    public void Push(string cmd, string json)
    {
        Send((ushort)Enum.Parse<SocketCmd>(cmd), 0, json.Trim() == "" ? "{}" : json);
    }

    public void Close(ushort code, string reason)
    {
        client.CloseOutputAsync((WebSocketCloseStatus)code, reason, CancellationToken.None).Wait();
    }

    async Task Serve(HttpListenerContext context)
    {
        WebSocket ws = (await context.AcceptWebSocketAsync(null)).WebSocket;
        client = ws;
        var cookies = context.Request.Cookies.Cast<Cookie>().ToDictionary(c => c.Name, c => Uri.UnescapeDataString(c.Value.Trim('"')));
        string json = JsonConvert.SerializeObject(cookies);
        Console.WriteLine("connect " + json);
        lock (requests) requests.Add(("connect", 0, json));
        // websocket-sharp (the client's library) fails on .NET on a message that comes while it is still opening
        await Task.Delay(100);
        Send((ushort)SocketCmd.PLAYER_LOGIN, 0, LoginState());
        var buffer = new byte[1 << 16];
        var message = new MemoryStream();
        while (ws.State == WebSocketState.Open)
        {
            WebSocketReceiveResult r;
            try { r = await ws.ReceiveAsync(buffer, CancellationToken.None); }
            catch (Exception) { break; }
            if (r.MessageType == WebSocketMessageType.Close) break;
            message.Write(buffer, 0, r.Count);
            if (!r.EndOfMessage) continue;
            Read(message.ToArray());
            message.SetLength(0);
        }
        if (ws.State == WebSocketState.CloseReceived) await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
        Console.WriteLine("disconnect");
    }

    // a frame: [0xFF cid:u16] cmd:u16 len:u16 serializer:byte JSON (little-endian, as SocketMsg packs it)
    void Read(byte[] frame)
    {
        int at = frame[0] == 0xFF ? 3 : 0;
        ushort cid = at > 0 ? BitConverter.ToUInt16(frame, 1) : (ushort)0;
        ushort cmd = BitConverter.ToUInt16(frame, at);
        int body = at + 5 + BitConverter.ToUInt16(frame, at + 2) * 4;
        string json = Encoding.UTF8.GetString(frame, body, frame.Length - body);
        if (cmd == (ushort)SocketCmd.PLAYER_PING)
        {
            Send(cmd, cid, null, frame);
            return;
        }
        if (cmd == (ushort)SocketCmd.NOTICE_PING) return; // the client's pong to the server's ping
        string name = ((SocketCmd)cmd).ToString();
        Console.WriteLine(name + " " + json);
        string reply, file = Path.Combine(data, "replies", name + ".json");
        lock (requests)
        {
            requests.Add((name, cid, json));
            if (!nextReply.Remove(name, out reply) && File.Exists(file)) reply = File.ReadAllText(file);
        }
        Send(cmd, cid, reply ?? "{}");
    }

    void Send(ushort cmd, ushort cid, string json, byte[] frame = null)
    {
        if (frame == null)
        {
            var ms = new MemoryStream();
            if (cid > 0) { ms.WriteByte(0xFF); ms.Write(BitConverter.GetBytes(cid)); }
            ms.Write(BitConverter.GetBytes(cmd));
            ms.Write(new byte[] { 0, 0, 1 });
            ms.Write(Encoding.UTF8.GetBytes(json));
            frame = ms.ToArray();
        }
        lock (listener) client.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
    }

    // the login reply: the parts of every data/login/*.json merged (objects joined, a table's rows added up)
    string LoginState()
    {
        var state = new JObject();
        foreach (string file in Directory.GetFiles(Path.Combine(data, "login"), "*.json").OrderBy(f => f, StringComparer.Ordinal))
            state.Merge(JObject.Parse(File.ReadAllText(file)), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Concat });
        lock (requests) if (nextReply.Remove("PLAYER_LOGIN", out string part)) state.Merge(JObject.Parse(part));
        // a table's rows in the order of their ids, as the game indexes them (arenaConfigs[arena - 1])
        foreach (JProperty table in (state["configData"] as JObject)?.Properties().ToList() ?? new List<JProperty>())
            if (table.Value is JArray rows && rows.All(r => r is JObject && r["id"]?.Type == JTokenType.Integer))
                table.Value = new JArray(rows.OrderBy(r => (long)r["id"]));
        return state.ToString(Formatting.None);
    }

    // the account service: success is 200 with the answer, failure an error status with the error key the client shows
    void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath.Trim('/');
        var form = HttpUtility.ParseQueryString(context.Request.HasEntityBody ? new StreamReader(context.Request.InputStream).ReadToEnd() : context.Request.Url.Query);
        Console.WriteLine(context.Request.HttpMethod + " /" + path + " " + JsonConvert.SerializeObject(form.AllKeys.ToDictionary(k => k, k => form[k])));
        string account = form["account"];
        JObject known = accounts.FirstOrDefault(a => (string)a["account"] == account);
        int status = 200;
        string body = "";
        bool wrongCode = account != null && form["code"] != (string)codes[account];
        byte[] bytes = null;
        switch (path)
        {
            case "serverpath":
                body = File.ReadAllText(Path.Combine(data, "serverpath.json")).Replace("$server", address).Replace("$port", port);
                break;
            case "account/find":
                known = accounts.FirstOrDefault(a => (string)a["device"] == form["device"]);
                if (known == null) { status = 404; body = "account-not-exist"; }
                else body = Public(known);
                break;
            case "account/check-email":
            case "account/check-phone":
                body = known != null ? "login" : "register";
                break;
            case "account/login":
            case "account/reset-email":
            case "account/reset-phone":
            case "account/trust":
                if (known == null) { status = 404; body = "account-not-exist"; }
                else if (path == "account/login" && (string)known["password"] != form["password"]) { status = 403; body = "password-is-error"; }
                else if (path != "account/login" && wrongCode) { status = 403; body = "verified-code-error"; }
                // an account whose data names a trusted device asks any other device for a code first
                else if (path == "account/login" && known["trust_device"] != null && (string)known["trust_device"] != form["trust"])
                    body = new JObject { ["id"] = known["id"], ["need_verify"] = true }.ToString(Formatting.None);
                else
                {
                    if (form["password"] != null) known["password"] = form["password"];
                    body = Public(known);
                }
                break;
            case "account/register-email":
            case "account/register-phone":
                if (known != null) { status = 409; body = path.EndsWith("email") ? "email-bound" : "phone-bound"; }
                else if (wrongCode) { status = 403; body = "verified-code-error"; }
                else
                {
                    known = new JObject { ["account"] = account, ["password"] = form["password"], ["id"] = account, ["session"] = Guid.NewGuid().ToString("N") };
                    accounts.Add(known);
                    body = Public(known);
                }
                break;
            case "code/sms":
            case "code/email":
            case "tracking":
                break;
            default: // a file of the data folder's files/ (the promotion's picture)
                string file = Path.Combine(data, "files", path);
                if (File.Exists(file)) bytes = File.ReadAllBytes(file);
                else status = 404;
                break;
        }
        bytes = bytes ?? Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    // what the account service tells the client about an account: all but its password
    static string Public(JObject account)
    {
        var copy = (JObject)account.DeepClone();
        copy.Remove("password");
        return copy.ToString(Formatting.None);
    }
}
