//价格: 货币种类和数量
[System.Serializable]
public class CurrencyData
{
    public enum Type
    {
        gold,
        crystal,
        stone,
        item,
    }

    public Type category;
    public int id;      //category为item时的物品ID
    public int num;

    public string symbol
    {
        get
        {
            switch (category)
            {
                case Type.gold:
                    return "(g)";
                case Type.crystal:
                    return "(c)";
                case Type.stone:
                    return "(stone)";
            }
            return string.Format("({0})", Singleton<ItemConfig>.Instance.GetItemProperty(id).font);
        }
    }
}
