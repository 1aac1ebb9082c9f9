using System;
using System.Collections.Generic;
using System.Globalization;

// 技能参数表: 键到值, 取值时转成要的类型
public class KeyValueDic : Dictionary<string, object>
{
    public static KeyValueDic CreateFromDic(Dictionary<string, string> dic)
    {
        KeyValueDic result = new KeyValueDic();
        foreach (var pair in dic)
        {
            result[pair.Key] = pair.Value;
        }
        return result;
    }

    public static KeyValueDic CreateFromJson(string json)
    {
        KeyValueDic result = new KeyValueDic();
        Dictionary<string, object> dic = DataParser.DeserializeObject<Dictionary<string, object>>(json);
        if (dic != null)
        {
            foreach (var pair in dic)
            {
                result[pair.Key] = pair.Value;
            }
        }
        return result;
    }

    public T GetValue<T>(string key, T defaultValue = default(T))
    {
        object value;
        if (!TryGetValue(key, out value) || value == null)
        {
            return defaultValue;
        }
        return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}
