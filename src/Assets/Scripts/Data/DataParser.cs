/*
 * Static helpers turn loosely typed server data into typed values and display text. They cover
 * Json.NET serialisation, conversion of parsed objects or JTokens, date parsing, countdown and
 * range strings, reward flattening and '|'-separated float lists. Several converters return
 * default values instead of throwing when input fails to convert. DateTimeConverter plugs
 * ParseDateTime into Json.NET, so dates travel as whole seconds counted from its EPOCH.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObscuredTypes = CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;


public class DataParser
{
    public static void DebugLogObj(object obj)
    {
        Debug.Log(ObjectToJson(obj));
    }

    public static string ObjectToJson(object obj)
    {
        JsonSerializerSettings settings = new JsonSerializerSettings();
        return JsonConvert.SerializeObject(obj, Formatting.Indented, settings);
    }

    /// <summary>
    /// Any Json.NET failure, such as malformed text or a type mismatch, is swallowed and yields
    /// default(T), so callers cannot tell a failed parse from a null result.
    /// </summary>
    public static T DeserializeObject<T>(string str)
    {
        try
        {
            return JsonConvert.DeserializeObject<T>(str);
        }
        catch (Exception)
        {
            return default(T);
        }
    }

    /// <summary>
    /// Data that is already a T is returned as is, and a JToken is converted by Json.NET. Any other
    /// non-null type is logged as an error and gives default(T), as do null input and any
    /// conversion exception.
    /// </summary>
    public static T ToObject<T>(object data)
    {
        try
        {
            T ret = default(T);
            if (data is T)
            {
                ret = (T)data;
            }
            else if (data is JToken)
            {
                JToken jtoken = (JToken)data;
                ret = jtoken.ToObject<T>();
            }
            else if (data != null)
            {
                Debug.LogError(string.Format("type:{0} value:{1}", data.GetType(), data));
            }
            return ret;
        }
        catch (Exception)
        {
            return default(T);
        }
    }

    /// <summary>
    /// Accepts the shapes a date can take after JSON parsing. Null gives new DateTime(), which is
    /// DateTime.MinValue. A long counts seconds from DateTimeConverter.EPOCH, so 86400L is one day
    /// after EPOCH. A string goes through DateTime.Parse with the current culture, which throws
    /// FormatException on unreadable text. Any other type yields default.
    /// </summary>
    public static DateTime ParseDateTime(object data)
    {
        if (data == null)
        {
            return new DateTime();
        }
        else if (data is DateTime)
        {
            // DateTime
            return (DateTime)data;
        }
        else if (data is long)
        {
            // JSON.NET 返回的是long
            return DateTimeConverter.EPOCH.AddSeconds((long)data);
        }
        else if (data is string)
        {
            // 字符串型
            return DateTime.Parse((string)data);
        }
        return default(DateTime);
    }

    /// <summary>
    /// Builds a coarse countdown after cutting the span to whole seconds. At least a day left shows
    /// days and hours, at least an hour shows hours and minutes, and anything less shows minutes;
    /// for example, 90061 s gives day-hour with 1 and 1.
    /// </summary>
    public static string GetLeftTime(TimeSpan ts)
    {
        string leftTime = string.Empty;
        int seconds = (int)ts.TotalSeconds;
        ts = new TimeSpan(0, 0, seconds);
        if (ts.Days > 0)
        {
            leftTime = Localization.Format("day-hour", ts.Days, ts.Hours);
        }
        else if (ts.Hours > 0)
        {
            leftTime = Localization.Format("hour-minute", ts.Hours, ts.Minutes);
        }
        else
        {
            // Whole minutes plus one, so 30 s shows 1 minute and 125 s shows 3.
            leftTime = Localization.Format("minutes", ts.Minutes + 1);
        }
        return leftTime;
    }

    /// <summary>
    /// Flattens a reward object into alternating id-string and count entries; for example,
    /// {"gold":100,"hero":5} becomes ["gold",100,"hero5",1]. Entry order follows the dictionary's
    /// enumeration of the input.
    /// </summary>
    public static List<object> ParseReward(object data)
    {
        Dictionary<string, object> dic = ToObject<Dictionary<string, object>>(data);
        List<object> loots = new List<object>();
        foreach (var each in dic)
        {
            // herochip maps hero ids to chip counts, and each pair becomes "herochip" plus the id,
            // followed by its count.
            if (each.Key.Equals("herochip"))
            {
                Dictionary<int, int> temp = ToObject<Dictionary<int, int>>(each.Value);
                foreach (var t in temp)
                {
                    loots.Add(each.Key + t.Key);
                    loots.Add(t.Value);
                }
            }
            else if (each.Key.Equals("hero"))
            {
                loots.Add(each.Key + Convert.ToInt32(each.Value));
                loots.Add(1);
            }
            else if (each.Key.Equals("items"))
            {
                List<Dictionary<string, int>> itemArray = ToObject<List<Dictionary<string, int>>>(each.Value);
                for (int i = 0; i < itemArray.Count; i++)
                {
                    // Every entry needs an item key. When a level is present, it takes the count
                    // slot instead of num.
                    loots.Add("item" + itemArray[i]["item"]);
                    if (itemArray[i].ContainsKey("level"))
                    {
                        loots.Add(itemArray[i]["level"]);
                    }
                    else
                    {
                        loots.Add(itemArray[i]["num"]);
                    }
                }
            }
            else if (each.Key.Equals("glyphs"))
            {
                List<Dictionary<string, int>> itemArray = ToObject<List<Dictionary<string, int>>>(each.Value);
                for (int i = 0; i < itemArray.Count; i++)
                {
                    string glyphsID = "glyphs" + itemArray[i]["glyphs"];
                    int num = itemArray[i]["num"];
                    // Glyphs expand to one pair per unit: {glyphs:7,num:3} adds "glyphs7",1 three
                    // times, and a num of zero or less adds nothing.
                    while (num-- > 0)
                    {
                        loots.Add(glyphsID);
                        loots.Add(1);
                    }
                }
            }
            else
            {
                // Any other key is kept as the id, and its value is converted to int.
                loots.Add(each.Key);
                loots.Add(Convert.ToInt32(each.Value));
            }
        }
        return loots;
    }

    /// <summary>
    /// Shows value as a ±20% band, with each end truncated and raised to at least 1. For example,
    /// 10 gives "8 - 12" and 3 gives "2 - 3", while 1 or 0 gives "1" because both ends collapse to
    /// the same number.
    /// </summary>
    public static string GetValueRange(int value)
    {
        int range1 = (int)(value * 0.8);
        if (range1 < 1)
        {
            range1 = 1;
        }
        int range2 = (int)(value * 1.2);
        if (range2 < 1)
        {
            range2 = 1;
        }
        if (range1 == range2)
        {
            return range1.ToString();
        }
        return string.Format("{0} - {1}", range1, range2);
    }

    /// <summary>
    /// Always hands back a new list, which is empty for null or empty input. Parts split on '|' are
    /// parsed with the invariant culture. If one part fails, parsing stops and the list keeps the
    /// values read before it, so "1.5|2|x" gives [1.5, 2].
    /// </summary>
    public static void Parse2List(string data, out List<ObscuredTypes.ObscuredFloat> dataList)
    {
        dataList = new List<ObscuredTypes.ObscuredFloat>();
        if (string.IsNullOrEmpty(data))
        {
            return;
        }
        try
        {
            string[] vList = data.Split(new char[] { '|' });
            for (int k = 0; k < vList.Length; k++)
            {
                dataList.Add(float.Parse(vList[k], System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        catch
        {
            return;
        }

    }
}

/// <summary>
/// Json.NET converter that writes a DateTime as a raw number of whole seconds since EPOCH, dropping
/// any fraction. It reads values back through DataParser.ParseDateTime, so long, string and
/// DateTime token values are all accepted.
/// </summary>
public class DateTimeConverter : DateTimeConverterBase
{
    /// <summary>
    /// EPOCH is built with DateTimeKind.Local, so the seconds written and read are measured from
    /// that moment in local time rather than UTC.
    /// </summary>
    public static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        long ms = (long)((DateTime)value - EPOCH).TotalSeconds;
        writer.WriteRawValue(ms.ToString());
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // A JSON null gives default(DateTime) without calling the parser.
        if (reader.Value == null)
        {
            return default(DateTime);
        }
        return DataParser.ParseDateTime(reader.Value);
    }
}
