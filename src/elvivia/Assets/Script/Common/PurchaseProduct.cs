/// <summary>
/// Plain data for one shop item as built by PurchaseBridge.ProductAdd. The price is stored in rmb
/// and also formatted once into priceString, for example 6 gives "6元", so later changes to rmb do
/// not update priceString.
/// </summary>
public class PurchaseProduct
{
    public int chargeId;
    public string id;
    public string icon;
    public string title;
    public string description;
    public float rmb;
    public int amount;
    public int extra;
    public string priceString;
    public bool shopped;

    public PurchaseProduct(int chargeId, string id, string title, float price, int amount, string icon, string description, int extra, bool shopped)
    {
        this.chargeId = chargeId;
        this.id = id;
        this.icon = icon;
        this.title = title;
        this.description = description;
        this.rmb = price;
        this.amount = amount;
        this.extra = extra;
        this.shopped = shopped;
        this.priceString = price + "元";
    }
}
