// Stand-in for the Xiaomi payment SDK behind the game's BridgeToMiPay: it initialises, but no payment is made on this
// machine, so every purchase answers unpaid.
using System;

public static class MiPaySdk
{
    public static void Init(string appId, string appKey, Action<bool> onInit)
    {
        onInit(true);
    }

    public static void Pay(string userId, string productId, float price, Action<bool, string> onResult)
    {
        onResult(false, "Unpaid");
    }
}
