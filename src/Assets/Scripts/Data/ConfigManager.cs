using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// 服务器下发的配置表: 表名 -> 行数组
public class ConfigManager : Singleton<ConfigManager>
{
    public Action<string> onConfigUpdating;

    private Dictionary<string, JArray> configs = new Dictionary<string, JArray>();

    public void Update(IDictionary<string, object> configData)
    {
        foreach (var pair in configData)
        {
            configs[pair.Key] = pair.Value as JArray ?? JArray.FromObject(pair.Value);
        }

        foreach (var key in configData.Keys)
        {
            if (onConfigUpdating != null)
            {
                onConfigUpdating(key);
            }
        }
    }

    public JArray GetConfig(string name)
    {
        JArray table;
        return configs.TryGetValue(name, out table) ? table : new JArray();
    }

    // 已有的表及其内容的md5, 登录时告诉服务器
    public string GetVerifyData()
    {
        var verify = new Dictionary<string, string>();
        using (var md5 = MD5.Create())
        {
            foreach (var pair in configs)
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(pair.Value.ToString(Formatting.None)));
                verify[pair.Key] = BitConverter.ToString(hash).Replace("-", string.Empty).ToLower();
            }
        }
        return JsonConvert.SerializeObject(verify);
    }
}
