/*
 * Holds one decoded server message. MyWebSocket.ReadMsg sets cmd and cid from the outer packet. A
 * non-empty error marks a failed reply, and the dictionaries carry each area's payload.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

public class MsgData
{
    public SocketCmd cmd;
    public int cid;
    public string error;
    public object data;
    public IDictionary<string, object> accountData;
    public IDictionary<string, object> playerData;
    public IDictionary<string, object> serverData;
    public IDictionary<string, object> matchingData;
    public IDictionary<string, object> roomData;
    public IDictionary<string, object> roomServer;
    public IDictionary<string, object> configData;
    public IDictionary<string, object> guildData;
    public IDictionary<string, object> otherPlayer;
}
