using System;

public class ChatPaintProperty : IComparable<ChatPaintProperty>
{
    public int id;
    public string color;
    public int cost;
    public int time; // 持续时间(小时)

    public int CompareTo(ChatPaintProperty other)
    {
        return cost != other.cost ? cost.CompareTo(other.cost) : id.CompareTo(other.id);
    }
}
