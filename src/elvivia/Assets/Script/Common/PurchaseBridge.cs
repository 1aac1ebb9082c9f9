/*
 * Static front for in-game purchases through MiPay. Product data is kept in a static list, Init
 * stores the server settings and starts BridgeToMiPay, and PurchaseConsumableProduct hands a
 * purchase to BridgeToMiPay with OnPurchaseConsumableProductComplete as its callback. That
 * callback calls the caller's handler once, clears it, then raises the onPurchaseConsumableProduct
 * event. The id of an unfinished purchase is kept in PlayerPrefs, so it survives restarts. Init
 * and PurchaseConsumableProduct read instance.debugLog, so Awake must have set instance before
 * they run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class PurchaseBridge : MonoBehaviour
{
    public const string PURCHASING_UNAVAILABLE = "PurchasingUnavailable";
    public const string EXISTING_PURCHASE_PENDING = "ExistingPurchasePending";
    public const string  USER_CANCELLED = "UserCancelled";
    public const string  VERIFY_CANCELLED = "VerifyCancelled";
    public const string PURCHASE_ERROR_ALI = "PurchaseErrorAli";
    public const string PURCHASE_ERROR_WX = "PurchaseErrorWX";
    public const string PURCHASE_ERROR_QQ = "PurchaseErrorQQ";
    /// <summary>
    /// Set by Awake; the last PurchaseBridge to wake is the one every static method uses.
    /// </summary>
    public static PurchaseBridge instance;

    private static bool _isInit;
    public static event Action onInit;
    public bool debugLog;
    public bool debugUI;

    public static string userId;
    public static string openId;

    /// <summary>
    /// Holds one caller's handler at a time; a second purchase started before the first completes
    /// replaces it.
    /// </summary>
    private static Action<bool, string> onPurchaseConsumableProductComplete;
    public static event System.Action<bool, string> onPurchaseConsumableProduct;

    /// <summary>
    /// Stored in PlayerPrefs rather than in memory, so a purchase left open is still seen after the
    /// app restarts.
    /// </summary>
    public static string pendingPurchaseID
    {
        get
        {
            return PlayerPrefs.GetString("pendingPurchaseID");
        }
        private set
        {
            PlayerPrefs.SetString("pendingPurchaseID", value);
        }
    }

    public static bool isInit
    {
        get
        {
            return _isInit;
        }

        // One-way latch: only the first true sets the flag and fires onInit, while false and any
        // later true are ignored.
        set
        {
            if (!_isInit && value)
            {
                _isInit = true;
                if (onInit != null) onInit();
            }
        }
    }

    public static string iapServer { get; private set; }
    public static string gameServer { get; private set; }
    public static string gameId { get; private set; }

    private PurchaseProduct selectedProduct;

    void Awake()
    {
        instance = this;
    }



    public static List<PurchaseProduct> products = new List<PurchaseProduct>();


    /// <summary>
    /// Appends without checking for duplicates, so the same id added twice appears twice in the
    /// list and in the debug panel.
    /// </summary>
    public static void ProductAdd(int chargeId, string id, string title, float price, int amount, string icon, string description, int extra = 0, bool shopped = true)
    {
        var product = new PurchaseProduct(chargeId, id, title, price, amount, icon, description, extra, shopped);
        products.Add(product);
    }

    public static void ProductClear()
    {
        products.Clear();
    }

    public static void Init(string iapServer, string gameServer, string gameId)
    {
        if (instance.debugLog) Debug.LogFormat("PurchaseBridge :: Init : iapServer={0}, gameServer={1}, gameId={2}", iapServer, gameServer, gameId);

        PurchaseBridge.iapServer = iapServer;
        PurchaseBridge.gameServer = gameServer;
        PurchaseBridge.gameId = gameId;

        BridgeToMiPay.Init();
    }

    public static string PurchaseManagerName()
    {
        return "MiPay";
    }

    public static void UpdateProducts()
    {
    }

    public static void PurchaseConsumableProduct(PurchaseProduct product, Action<bool, string> completionHandler)
    {
        if (instance.debugLog) Debug.LogFormat("PurchaseBridge :: PurchaseConsumableProduct : isInit={0}, gameId={1}, userId={2}", isInit, gameId, userId);

        // Fails at once through the handler when not initialised or when gameId or userId is
        // empty; nothing reaches BridgeToMiPay.
        if (!isInit || string.IsNullOrEmpty(gameId) || string.IsNullOrEmpty(userId))
        {
            if (completionHandler != null) completionHandler(false, PURCHASING_UNAVAILABLE);
            Tracking.Event("MiPay", "error:not_init");
            return;
        }

        // A handler still set means an earlier purchase never reported back; it is only logged,
        // then overwritten below.
        if (onPurchaseConsumableProductComplete != null)
        {
            Debug.LogWarningFormat("Unfinished purchase: {0}", pendingPurchaseID);
        }


        onPurchaseConsumableProductComplete = completionHandler;

        BridgeToMiPay.PurchaseConsumableProduct(product, OnPurchaseConsumableProductComplete);
    }

    static void OnPurchaseConsumableProductComplete(bool success, string info)
    {
        if (onPurchaseConsumableProductComplete != null)
        {
            onPurchaseConsumableProductComplete(success, info);
        }
        // Cleared after the call so each handler runs at most once, while the event below fires
        // for every completion.
        onPurchaseConsumableProductComplete = null;

        if (onPurchaseConsumableProduct != null)
        {
            onPurchaseConsumableProduct(success, info);
        }
    }

    /// <summary>
    /// Toggles the stored id. With none stored it saves purchaseID, with the same id stored it
    /// clears it, and with a different id it logs and keeps the old one. For example, from empty,
    /// "A" stores "A", "A" again clears it, and "B" while "A" is stored leaves "A".
    /// </summary>
    public static void UpdatePendingPurchaseID(string purchaseID)
    {
        string _purchaseID = pendingPurchaseID;
        if (string.IsNullOrEmpty(_purchaseID))
        {
            pendingPurchaseID = purchaseID;
        }
        else if (_purchaseID.Equals(purchaseID))
        {
            pendingPurchaseID = null;
        }
        else
        {
            Debug.LogErrorFormat("Unfinished purchase: {0}", _purchaseID);
        }
    }

    /// <summary>
    /// Unlike UpdatePendingPurchaseID this always overwrites; a different stored id is only logged.
    /// </summary>
    public static void SetPendingPurchaseID(string purchaseID)
    {
        if (!string.IsNullOrEmpty(pendingPurchaseID) && !pendingPurchaseID.Equals(purchaseID))
        {
            Debug.LogErrorFormat("Unfinished purchase: {0}", pendingPurchaseID);
        }
        pendingPurchaseID = purchaseID;
    }

    /// <summary>
    /// Always clears, whatever id is passed; a mismatch is only logged.
    /// </summary>
    public static void UnsetPendingPurchaseID(string purchaseID)
    {
        if (!string.IsNullOrEmpty(pendingPurchaseID) && !pendingPurchaseID.Equals(purchaseID))
        {
            Debug.LogErrorFormat("Unfinished purchase: {0}", pendingPurchaseID);
        }
        pendingPurchaseID = null;
    }

    /// <summary>
    /// Debug panel drawn only when debugUI is on. It lists products as buttons, with the selected
    /// one disabled, and offers Init and purchase buttons.
    /// </summary>
    void OnGUI()
    {
        if (debugUI)
        {
            GUILayout.Label(isInit ? "Init Successed!" : "Init Failed!");

            foreach (var product in products)
            {
                if (selectedProduct != null && product.id == selectedProduct.id)
                {
                    GUI.enabled = false;
                }

                if (GUILayout.Button(product.id, GUILayout.Height(50), GUILayout.Height(100)))
                {
                    selectedProduct = product;
                }

                // Reset after each button so that only the selected product's button is drawn
                // disabled.
                GUI.enabled = true;
            }

            GUILayout.Label("Selected Product Id:" + (selectedProduct != null ? selectedProduct.id : string.Empty));

            if (GUILayout.Button("Init", GUILayout.Height(40), GUILayout.MaxWidth(Screen.width)))
            {
                Init("https://iap.studio.example/", "ws://ws.studio.example", "YOUR_GAME_ID");
            }

            if (GUILayout.Button("Purchase Consumable", GUILayout.Height(40), GUILayout.MaxWidth(Screen.width)))
            {
                PurchaseConsumableProduct(selectedProduct, (bool didSucceed, string error) =>
                {
                    if (instance.debugLog) Debug.Log("purchasing Consumable " + selectedProduct.id + ((" result: " + didSucceed)));
                });
            }
        }
    }

}
