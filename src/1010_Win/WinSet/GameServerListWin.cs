/*
 * Keeps a static, lazily parsed table of game servers from the GameServerList config string and
 * picks a server for CloudNet from it. It also drives a popup listing the servers by region in two
 * columns with live ping. OnEnter records the configured tag and builds the list, or closes at
 * once when there are fewer than two servers. Refresh lays out pooled cells and starts pinging the
 * other hosts, Update writes pings each frame, and OnDisable stops those pings. Choosing an active
 * server stores its tag, reruns LoadGameServer, and closes the popup a frame later.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Newtonsoft.Json;

/// <summary>
/// One server entry as deserialized from the list config. LoadServerList sets id and host from the
/// dictionary key, and sets port too when the key has a colon.
/// </summary>
public class GameServerInfo
{
    public int index;
    
    public string id;       // host:port
    public string host;
    public int port;
	public string region;
	public string tag;
	public string flag;
    public string continents;
	public string city;
    
    public uint ping;
    public bool active;
    public uint numPlayers;

    /// <summary>
    /// A server is selectable only when it is flagged active and its listed ping is under 300.
    /// </summary>
    public bool IsActive { get { return this.active && this.ping < 300; } }
}

public class GameServerListWin : MonoBehaviour
{
    public Action onComplete;
    
    public UIWidget cover;
    public UIScrollView scroll_view;
	public UILabel tempContinentLbl;
    public ServerCell templateCell;

    private static IDictionary<string, GameServerInfo> serverList;
    /// <summary>
    /// Parses the config on first access; the result may still be null if parsing fails.
    /// </summary>
    public static IDictionary<string, GameServerInfo> ServerList
    {
        get
        {
            if (serverList == null)
            {
                LoadServerList();
            }

            return serverList;
        }
    }

    private string gameServer;
    private string gameServerID;

    private ListContainer<ServerCell> container;
    private ListContainer<UILabel> continentContainer;


    /// <summary>
    /// Layout steps in local units: the region label height, the column offset in x, and the cell
    /// row height.
    /// </summary>
    private const float CONTINENT_HEIGHT = 30f;
    private const float SERVER_CELL_WEIGHT = 274f;
    private const float SERVER_CELL_HEIGHT = 60f;

    private void Awake()
    {
        this.container = new ListContainer<ServerCell>(this.templateCell, true);
        this.continentContainer = new ListContainer<UILabel>(this.tempContinentLbl, true);
    }
    
    private void Start()
    {
        UIEventListener.Get(this.cover.gameObject).onClick = this.OnClickBack;
    }
    
    private void Update()
    {
        if (serverList == null) return;
        
        GameServerInfo info = null;

        foreach (var cell in this.container.list)
        {
            if (string.IsNullOrEmpty(cell.serverId)) continue;
            // Cells not parented to the scroll view are skipped.
            if (this.scroll_view.transform != cell.transform.parent) continue;
            if (serverList.TryGetValue(cell.serverId, out info))
            {
                if (info.IsActive)
                {
                    var p = MonoSingleton<PingCenter>.Instance.GetPing(info.host);
                    if (p >= 0)
                    {
                        // The shown figure is the ping measured to the host plus the server's
                        // listed ping. A negative measurement means no result yet and leaves the
                        // cell unchanged.
                        cell.SetPing(p + info.ping);
                    }
                }
                else
                {
                    cell.SetMaintain();
                }
            }
        }
    }

    private void OnEnter()
    {
        this.gameServer = BraneVioConfig.GameServer;
    	this.gameServerID = string.Empty;
        if (serverList == null) LoadServerList();
        // With one server or none there is nothing to choose, so the popup closes after a frame.
        if (serverList == null || serverList.Count <= 1)
        {
            Debug.LogError("Less than one");
            StartCoroutine(this.DelayedComplete());
            return;
        }

        this.Refresh();
    }

    private void Refresh()
    {
        List<GameServerInfo> sl = new List<GameServerInfo>(serverList.Values);
        sl.Sort(delegate(GameServerInfo a, GameServerInfo b) { return a.index - b.index; });

        this.continentContainer.Reset();
        this.container.Reset();
        
        string continent = string.Empty;
        int contient_index = 0;
        Vector3 pos = Vector3.zero;
        foreach (var info in sl)
        {
            // Entries without continents are not listed, even though the grouping is by region.
            if (info.continents == null || info.continents == "")
            	continue;

            // A region change starts a new label. If the previous region ended with one cell in a
            // half-filled row, y first drops a row. For example, a region with three cells puts
            // its label at y 0 and its cells at (0,-30), (274,-30) and (0,-90); the next label
            // goes at y -150.
            if (continent != info.region)
            {
                if (contient_index % 2 == 1)
				{
					pos.y -= SERVER_CELL_HEIGHT;
				}

                continent = info.region;
                contient_index = 0;
                
            	var lbl_continent = this.continentContainer.GetObject();
				this.continentContainer.MoveNext();
            	lbl_continent.text = Localization.Get(info.region);
                pos.x = 0;
                lbl_continent.transform.localPosition = pos;
                pos.y -= CONTINENT_HEIGHT;

            }

            var cell = this.container.GetObject();
            this.container.MoveNext();
            cell.SetServerInfo(info);
            
            //判断能否选择
            var btn_listener = UIEventListener.Get(cell.gameObject);
            // Removing the handler first stops it stacking on reused cells; inactive servers get
            // no click handler.
            btn_listener.onClick -= this.OnClickServer;
            if (info.IsActive)
            {
                btn_listener.onClick += this.OnClickServer;
            }
            
            //选择当前服务器
            if (CloudNet.instance.gameServer.Contains(info.id))
            {
                // Marks the server whose id appears in the current CloudNet URL. That id is also
                // left out of pinging.
                this.gameServerID = info.id;
                cell.isUsing = true;
            }
            else
            {
                cell.isUsing = false;
            }

            cell.transform.localPosition = pos;
            
            //调整坐标和index
            if (contient_index % 2 == 0)
            {
                pos.x += SERVER_CELL_WEIGHT;
            }
            else
            {
                pos.x = 0f;
                pos.y -= SERVER_CELL_HEIGHT;
            }

            contient_index++;

        }
        
        this.container.UnifyRest(MyUtils.MoveAway);
        this.continentContainer.UnifyRest(MyUtils.MoveAway);
        this.RefreshServerCell();

        if (MonoSingleton<PingCenter>.Instance == null) return;
        foreach (var item in serverList)
        {
            if (item.Key == this.gameServerID) continue;
            // Every other host is pinged; OnDisable stops the same set.
            MonoSingleton<PingCenter>.Instance.StartPing(item.Value.host);
        }
    }

    private void OnDisable()
    {
        if (MonoSingleton<PingCenter>.Instance == null) return;
        foreach (var item in serverList)
        {
            if (item.Key == this.gameServerID) continue;
            MonoSingleton<PingCenter>.Instance.StopPing(item.Value.host);
        }
    }

    private void RefreshServerCell()
    {
        this.scroll_view.panel.ResetAnchors();
        this.scroll_view.panel.UpdateAnchors();
        
        this.scroll_view.ResetPosition();
    }

    public static string GetServerTag(string url)
    {
        Uri uri = new Uri(url);
        // Builds the key the same way LoadServerList splits it, so host h and port 9000 give
        // h:9000. An unknown server yields an empty tag.
        string id = string.Format("{0}:{1}", uri.Host, uri.Port);
        GameServerInfo info = null;
        if (serverList.TryGetValue(id, out info))
        {
            return info.tag;
        }
        return string.Empty;
    }

    private IEnumerator DelayedComplete()
    {
        // Waits to the end of the frame before closing. onComplete fires once and is then cleared.
        // The socket is closed only when it is connected and the configured tag differs from the
        // one saved in OnEnter.
        yield return new WaitForEndOfFrame();

        MyPage.RootPopDown("GameServerListWin");
		
        if (this.onComplete != null)
		{
            this.onComplete();
            this.onComplete = null;
		}
        
        if (this.gameServer != BraneVioConfig.GameServer && WebSocketClient.instance.IsConnected)
        {
            WebSocketClient.instance.Disconnect(MyWebSocket.MyCloseStatusCode.Normal);
        }
    }

    private void OnClickServer(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        ServerCell cell = go.GetComponent<ServerCell>();
        this.SetGameServer(cell.serverId);
    }
    
    private void OnClickBack(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown("");
    }

    private void SetGameServer(string serverID)
    {
        GameServerInfo info = null;
        // A known but inactive server is ignored. An unknown id skips the tag change but still
        // reloads and closes.
        if (serverList.TryGetValue(serverID, out info))
        {
            if (info.IsActive)
            {
                BraneVioConfig.GameServer = info.tag;
            }
            else return;
        }

        LoadGameServer();
        StartCoroutine(this.DelayedComplete());
    }

    public static void LoadServerList()
    {
    	var js = BraneVioConfig.GetString("GameServerList", string.Empty);
        try
        {
            serverList = JsonConvert.DeserializeObject<IDictionary<string, GameServerInfo>>(js);
            foreach (var item in serverList)
            {
                var id = item.Key;
                var info = item.Value;
                info.id = id;

                // Keys have the form host:port; a key without a colon leaves port as deserialized.
                var parts = id.Split(':');
                info.host = parts[0];
                if (parts.Length > 1)
                {
                    info.port = Convert.ToInt32(parts[1]);
                }
            }
        }
        catch (Exception)
        {
            // Any exception while parsing or splitting keys is logged as a warning rather than
            // thrown.
            Debug.LogWarning("invalid game server list: " + js);
        }
    }

    public static void LoadGameServer()
    {
        LoadServerList();
        if (serverList == null || serverList.Count < 1) return;

        GameServerInfo result = null;
        List<GameServerInfo> list = new List<GameServerInfo>(serverList.Values);
        
        if (list.Count > 1)
        {
            list.Sort(delegate(GameServerInfo a, GameServerInfo b)
            {
                return a.index - b.index;
            });
        }
        
        var idx = list.GetEnumerator();
        // Chinese builds take the first server tagged CN in index order.
        if (BuildSettings.instance.IsChinese)
        {
            while (idx.MoveNext())
            {
                var info = idx.Current;
                if (info.tag == "CN")
                {
                    result = info;
                    break;
                }
            }
        }
        else
        {
            string gameServer = BraneVioConfig.GameServer;
            string continent = BraneVioConfig.GetString("continent", "ZZ");

            List<GameServerInfo> options = new List<GameServerInfo>();

            // A server matching the saved tag wins. While scanning, servers whose continents
            // string contains the configured continent code (default ZZ) are collected as
            // fallbacks.
            while (idx.MoveNext())
            {
                var info = idx.Current;
                if (info.tag == gameServer)
                {
                    result = info;
                    break;
                }
                
                if (!string.IsNullOrEmpty(info.continents) && info.continents.Contains(continent))
                {
                    options.Add(info);
                }
            }
            
            if (result == null)
            {
                // The saved tag matched nothing, so it is cleared. The fallback used is an active
                // server first, then the one with the fewest players. With no fallback, CloudNet
                // is left unchanged.
                BraneVioConfig.GameServer = string.Empty;
                if (options.Count > 0)
                {
                    options.Sort(delegate(GameServerInfo a, GameServerInfo b)
                    {
                        if (a.IsActive != b.IsActive) return a.IsActive ? -1 : 1;
                        return a.numPlayers.CompareTo(b.numPlayers);
                    });

                    result = options[0];
                }
            }
        }
        
        
        if (result == null) return;

        // Only the host and port of the CloudNet URL are replaced; the scheme and path are kept.
        UriBuilder newUri = new UriBuilder(CloudNet.instance.gameServer);
        newUri.Host = result.host;
        newUri.Port = result.port;
        CloudNet.instance.gameServer = newUri.ToString();
	}
}
