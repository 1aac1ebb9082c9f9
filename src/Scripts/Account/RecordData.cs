using System.Collections.Generic;

/// <summary>
/// Plain data record filled by deserialization, so field names must match the incoming keys
/// exactly.
/// </summary>
public class RecordInfo
{
    public int id;

    public string name;

    /// <summary>
    /// 房间类型
    /// </summary>
    public int type;

    /// <summary>
    /// 房间模式
    /// </summary>
    public int mode;

    /// <summary>
    /// 场馆
    /// </summary>
    public int arena;

    public string address;

    /// <summary>
    /// 地形
    /// </summary>
    public int terrain;

    /// <summary>
    /// 创建日期
    /// </summary>
    public long created;

    public List<RecordPlayerInfo> players;

    public string record;
}

/// <summary>
/// One player's entry inside a record's players list.
/// </summary>
public class RecordPlayerInfo
{
    public string id;
    public string name;

    public string guild;
    public string country;

    public int score;
}
