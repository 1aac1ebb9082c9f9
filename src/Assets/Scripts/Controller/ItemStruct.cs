public struct ItemStruct
{
    public string id;
    public int num;
}
