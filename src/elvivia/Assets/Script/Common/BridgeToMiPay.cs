using System;

// 小米支付桥接
public static class BridgeToMiPay
{
    public static void Init()
    {
        BuildSettings settings = BuildSettings.instance;
        MiPaySdk.Init(settings.MiPay_AppId, settings.MiPay_AppKey, (ok) => PurchaseBridge.isInit = ok);
    }

    public static void PurchaseConsumableProduct(PurchaseProduct product, Action<bool, string> completionHandler)
    {
        MiPaySdk.Pay(PurchaseBridge.userId, product.id, product.rmb, completionHandler);
    }
}
