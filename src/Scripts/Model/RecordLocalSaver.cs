//本地战报保存, 按玩家区分
public class RecordLocalSaver : Singleton<RecordLocalSaver>
{
    public string playerID;

    public void Initial(string playerID)
    {
        this.playerID = playerID;
    }
}
