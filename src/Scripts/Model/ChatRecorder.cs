using System.Collections.Generic;
using UnityEngine;

//本地保存的私聊记录
public class ChatRecorder : Singleton<ChatRecorder>
{
    public List<ChatInfo> GetChatRecord(int selfID, int otherID)
    {
        string key = string.Format("chat_{0}_{1}", selfID, otherID);
        if (!PlayerPrefs.HasKey(key))
        {
            return null;
        }
        return DataParser.DeserializeObject<List<ChatInfo>>(PlayerPrefs.GetString(key));
    }
}
