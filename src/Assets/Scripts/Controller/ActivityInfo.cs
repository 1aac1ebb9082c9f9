using System;

public class ActivityInfo
{
    public static class ActivityType
    {
        public const int NEWBIE_PACK = global::ActivityType.NewHandPack;
    }

    public string id;
    public int type;
    public string value1;
    public long begin;
    public long end;

    public DateTime getBegin()
    {
        return DataParser.ParseDateTime(begin);
    }

    public DateTime getEnd()
    {
        return DataParser.ParseDateTime(end);
    }
}
