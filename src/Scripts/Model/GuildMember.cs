using System;
using Newtonsoft.Json;

[System.Serializable]
public class GuildMember : IComparable<GuildMember>
{
    //职位: 从低到高
    public enum Permission
    {
        Member = 1,
        Elite,
        Captain,
        Co_Leader,
        Leader,
    }

    public int id;
    public string name;
    public Permission pe;
    public int score;
    public bool online;
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime lastLoginAt;
    public int st;      //累计捐献纹章
    public int cb;      //本周捐献纹章
    public int hc;      //累计捐献碎片
    public int hcw;     //本周捐献碎片

    //职位高的在前, 同职位积分高的在前
    public int CompareTo(GuildMember other)
    {
        if (pe != other.pe)
        {
            return other.pe.CompareTo(pe);
        }
        if (score != other.score)
        {
            return other.score.CompareTo(score);
        }
        return id.CompareTo(other.id);
    }
}
