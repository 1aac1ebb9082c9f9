using System.Collections.Generic;

public static class ShopProductConfig
{
    private static List<ShopProductInfo> products = new List<ShopProductInfo>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("shopproductconfig"))
        {
            products = new List<ShopProductInfo>(Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<ShopProductInfo>());
        }
    }

    public static ShopProductInfo GetProduct(int id)
    {
        return products.Find(p => p.id == id);
    }

    public static ShopProductInfo GetProductWithValueID(string type, int id)
    {
        return products.Find(p => p.type == type && p.value == id);
    }

    public static List<ShopProductInfo> GetShopProduct(int display)
    {
        return products.FindAll(p => p.display == display);
    }

    public static List<ShopProductInfo> ShopExchangeInfo()
    {
        return products.FindAll(p => p.type == "exchange");
    }
}
