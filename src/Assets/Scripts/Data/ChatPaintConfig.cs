using System.Collections.Generic;

public class ChatPaintConfig : Singleton<ChatPaintConfig>
{
    public Dictionary<int, ChatPaintProperty> chatPaintDic = new Dictionary<int, ChatPaintProperty>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("chatpaintconfig"))
        {
            var dic = Singleton<ChatPaintConfig>.Instance.chatPaintDic;
            dic.Clear();
            foreach (var prop in Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<ChatPaintProperty>())
            {
                dic[prop.id] = prop;
            }
        }
    }

    public ChatPaintProperty GetChatPaintProperty(int id)
    {
        ChatPaintProperty prop;
        chatPaintDic.TryGetValue(id, out prop);
        return prop;
    }
}
