public class ShopProductInfo
{
    public int id;
    public string type;  // troop, hero, heroskin, afriend, exchange ...
    public int value;    // 对应的兵种/英雄等id
    public string card;
    public string desc;
    public string icon;
    public int display;  // 所在商店页
    public CurrencyData currency;

    public int GetAFriendPrice()
    {
        return currency.num;
    }
}
