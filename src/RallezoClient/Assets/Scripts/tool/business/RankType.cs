//排行榜种类, 与标签页顺序一致(标签序号+1)
public enum RankType
{
    Unknown,
    Global,
    Local,
    Kings,
    Guild,
    HR,
    Charm,
    Embattle,
}
