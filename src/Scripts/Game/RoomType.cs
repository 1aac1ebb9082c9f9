//战报的房间类型: 从阵法(GVG)开始为阵法战报
public enum RoomType
{
    Embattle = 20,
}
