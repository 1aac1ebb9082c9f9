/// <summary>
/// Plain serializable record of one tracked bonus item, holding its type, item, amount, price and
/// source.
/// </summary>
[System.Serializable]
internal class TrackingBonusItem
{
    public string type;
    public string item;
    public int amount;
    public int price;
    public int source;
}
