/*
 * Replays a recorded room by feeding its timestamped entries back into the game as if they came
 * from the server. BeginPlayback picks one of two entry paths by room type. When the needed data
 * is present, both paths fill recordList, set startTime, take durationTime from the last entry's
 * "t", and reset RoomData. Update then walks recordList, applying each entry once elapsed time
 * reaches its "t": skill entries go to IngamePage, "st" entries to OnRoomSkillEntiry, and all
 * others to RoomData.Update. IsPlayback reports whether recordList is non-null, and Quit clears it
 * through reset.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using Newtonsoft.Json.Linq;

using Unity.IO.Compression;

public class GamePlayback : MonoBehaviour
{
    private static GamePlayback _instance;
    public static GamePlayback instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<GamePlayback>();
            }

            return _instance;
        }
    }

    dfList<uint> _uint_buffer = dfList<uint>.Obtain();

    public Dictionary<string, object> recordData;
    public static void BeginPlayback(Dictionary<string, object> room_data, int room_type)
    {
        if (instance != null)
        {
            // Room types numbered at or above Embattle carry their record inside a "data" JSON
            // string rather than as a compressed "record" field.
            if (room_type >= (int)RoomType.Embattle)
            {
                BeginEmbattleRecord(room_data);
            }
            else
            {
                instance.Begin(room_data);
            }
        }
    }

    public static bool IsPlayback()
    {
        if (instance == null)
        {
            return false;
        }
        return instance.recordList != null;
    }

    public static void Quit()
    {
        if (instance != null)
        {
            instance.reset();
        }
    }

    public float startTime;
    public float durationTime;
    private int index = 0;
    private List<object> recordList;

    public void Begin(Dictionary<string, object> room_data)
    {
        // The last entry's "t" is taken as the replay length in seconds, so an empty list throws
        // here.
        string record = Decompress(System.Convert.ToString(room_data["record"]));
        recordList = DataParser.DeserializeObject<List<object>>(record);
        startTime = Time.time;
        Dictionary<string, object> dict = ((JToken)recordList[recordList.Count - 1]).ToObject<Dictionary<string, object>>();
        durationTime = (float)(double)dict["t"];

        RoomData.Instance.Reset();
        RoomData.Instance.Update(room_data);
        RoomClient.instance.OnJoinRoom(null);
    }

    public static void BeginEmbattleRecord(Dictionary<string, object> room_data)
    {
        string data = room_data["data"].ToString();
        Dictionary<string, object> d = DataParser.DeserializeObject<Dictionary<string, object>>(data);
        if (d.ContainsKey("player1") && d.ContainsKey("player2") && d.ContainsKey("record"))
        {
            string player1 = d["player1"].ToString();
            string player2 = d["player2"].ToString();
            string record = d["record"].ToString();

            GamePlayback.instance.recordList = DataParser.DeserializeObject<List<object>>(record);
            Dictionary<string, object> dict = ((JToken)GamePlayback.instance.recordList[GamePlayback.instance.recordList.Count - 1]).ToObject<Dictionary<string, object>>();
            // Half a second is added to the embattle duration. The record string here is parsed
            // directly and is not passed through Decompress.
            GamePlayback.instance.durationTime = (float)(double)dict["t"] + 0.5f;

            GamePlayback.instance.startTime = Time.time;

            RoomData.Instance.Reset();

            DFE.instance.StartEmbattleRecord(player1, player2);
        }
        else
        {
            Alert.Init("key not found");
        }
    }

    /// <summary>
    /// Expects base64 text of a zlib-wrapped stream; slicing off the wrapper leaves raw Deflate
    /// data that DeflateStream can read. Input shorter than six bytes makes the slice invalid and
    /// throws.
    /// </summary>
    public static string Decompress(string param)
    {
        string resValue = string.Empty;
        byte[] b = Convert.FromBase64String(param);
        //压缩数据去掉开头2字节和末尾4字节的校验
        //解压时要读取压缩数据，只能以输入流的方式进行读取
        MemoryStream stream = new MemoryStream(b, 2, b.Length - 6);
        //创建Deflate解压流
        DeflateStream sr = new DeflateStream(stream, CompressionMode.Decompress);
        //创建StreamReader对象
        //读取StreamReader对象
        StreamReader reader = new StreamReader(sr);
        resValue = reader.ReadToEnd();
        //释放对象资源
        stream.Close();
        sr.Close();
        reader.Close();
        return resValue;
    }

    void reset()
    {
        recordList = null;
        startTime = 0;
        index = 0;
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (recordList == null)
        {
            return;
        }

        // At most one entry is consumed per frame, so several entries due at the same time are
        // spread over consecutive frames.
        if (recordList.Count > 0 && index < recordList.Count)
        {
            Dictionary<string, object> dict = ((JToken)recordList[index]).ToObject<Dictionary<string, object>>();
            // The dictionary is rebuilt from the JToken every frame, so this troops conversion
            // runs again on each frame the entry waits. recordList itself is never changed.
            if (dict.ContainsKey("troops") && (dict["troops"] is string))
            {
                string troops = (string)dict["troops"];
                if (troops.StartsWith("b64"))
                {
                    dict["troops"] = Convert.FromBase64String(troops.Substring(3));
                }
                else if (troops.Contains("|"))
                {
                    // The two comma lists of unsigned ints become raw bytes with a single '|' byte
                    // between them. For example, "1,2|3" gives 2*4 + 1 + 1*4 = 13 bytes.
                    string[] ss = troops.Split(new char[] { '|' });
                    string[] s0 = ss[0].Split(new char[] { ',' });
                    string[] s1 = ss[1].Split(new char[] { ',' });

                    _uint_buffer.Clear();
                    _uint_buffer.EnsureCapacity(s0.Length);
                    for (int i = 0; i < s0.Length; i++)
                    {
                        _uint_buffer.Add(uint.Parse(s0[i]));
                    }
                    // Copied because _uint_buffer is reused for the second list.
                    dfList<uint> tmp = _uint_buffer.Clone();

                    _uint_buffer.Clear();
                    _uint_buffer.EnsureCapacity(s1.Length);
                    for (int i = 0; i < s1.Length; i++)
                    {
                        _uint_buffer.Add(uint.Parse(s1[i]));
                    }

                    byte[] b = new byte[(tmp.Count + _uint_buffer.Count) * sizeof(uint) + 1];
                    int offset = 0;
                    Buffer.BlockCopy(tmp.Items, 0, b, offset, tmp.Count * sizeof(uint));
                    offset += tmp.Count * sizeof(uint);

                    b[offset] = (byte)'|';
                    offset += 1;

                    Buffer.BlockCopy(_uint_buffer.Items, 0, b, offset, _uint_buffer.Count * sizeof(uint));

                    dict["troops"] = b;
                }
                else
                {
                    dict["troops"] = troops;
                }
            }

            try
            {
                float ts = (float)System.Convert.ToDouble(dict["t"]);
                if (Time.time - startTime >= ts)
                {
                    // The index moves before dispatch, so an entry that throws while being applied
                    // is logged and skipped rather than retried.
                    index++;
                    if (dict.ContainsKey("skill"))
                    {
                        IngamePage.Instance.onRoomSkill(System.Convert.ToInt32(dict["skill"]));
                    }
                    else if (dict.ContainsKey("st"))
                    {
                        RoomData.Instance.OnRoomSkillEntiry(dict["st"]);
                    }
                    else
                    {
                        RoomData.Instance.Update(dict);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                Debug.LogError(dict["t"]);
            }
        }
    }
}
