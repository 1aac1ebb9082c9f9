//结算额外奖励种类, 有广告时+1
public enum ExtraBonusType
{
    Other = 0,
    Matching = 2,
}
