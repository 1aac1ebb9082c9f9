/*
 * ShopPage holds numeric product identifiers used elsewhere. ShopTabPage runs the tabbed shop
 * screen and the store purchase flow. While PurchaseBridge reports a pending purchase, the charge
 * tab is banned, and clicking it shows that purchase's id. Purchase covers the loading overlay,
 * which closes when the store callback returns, a server charge event arrives, or a timeout
 * passes. It then turns store failure codes into alerts.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class ShopPage : MonoBehaviour {
    public const int PRODUCT_RENAME_CARD = 1;
    public const int PRODUCT_AFRIEND = 2;
    public const int PRODUCT_BLACK = 7;
    public const int PRODUCT_SPEAKER = 8;
    public const int PRODUCT_CREATE_CLAN = 11;
    public const int PRODUCT_EXPLORE = 12;
    public const int PRODUCT_GLYPHS_PAGE = 15;
	public const int PRODUCT_EXPLORE1 = 201;
	public const int PRODUCT_EXPLORE2 = 202;
    public const int PRODUCT_HERO = 1000;
    public const int PRODUCT_HERO_SKILL = 2000;
    public const int PRODUCT_OPEN_CHEST = 100000;
    public const int PRODUCT_GLYPHS_SEAT = 100001;
    public const int PRODUCT_GLYPHS_COMPOSE = 100002;
    public const int PRODUCT_GUILD_RENAME = 100003;
    public const int PRODUCT_GUILD_SIGNET = 100004;
    public const int PRODUCT_DAILY_CHIP = 100005;
    public const int PRODUCT_CHALLENGE = 100006;
    public const int PRODUCT_EQUIP_POS = 100008;
    public const int PRODUCT_PRIVATE_TICKET = 100009;
    public const int PRODUCT_RENAME = 100010;
    public const int PRODUCT_REPAIR_HALO = 100011;
    public const int PRODUCT_UNLOCK_FORMATION = 100012;
    public const int PRODUCT_RENAME_FORMATION = 100013;
    public const int PRODUCT_GLYPHS_ON_SEAT_UPGRADE = 100014;
    public const int PRODUCT_FRIEND_REMARK = 100015;

    
}

public class ShopTabPage : TabPageBase {
    private static ShopTabPage _instance;
    /// <summary>
    /// Lazily finds and caches the scene instance, so the static Purchase method can drive the
    /// loading overlay.
    /// </summary>
    private static ShopTabPage instance{
        get{
            if(_instance==null)
                _instance = HUD.instance.FindObject<ShopTabPage>();

            return _instance;
        }
    }

    public enum TabID
    {
        CHARGE=0,
        EXCHANGE=1,
        SHOP = 2,
        GOODY = 3,
        Gift = 4
    };

    
    private Coroutine loadingTimer;

    #region implemented abstract members of TabPageBase
    /// <summary>
    /// Uses the enum member name as the tab key, so 2 becomes "SHOP". An id outside the enum
    /// becomes its number as text.
    /// </summary>
    protected override string GetTabById (int tabID)
    {
    	return ((TabID)tabID).ToString();
    }
    #endregion
    /// <summary>
    /// Resets every ban, then bans the charge tab only while a purchase is pending.
    /// </summary>
    protected override int RefreshTabButtonVisibility(){
        ClearBanFlag();
        if (!string.IsNullOrEmpty(PurchaseBridge.pendingPurchaseID)) {
            BanTab((int)TabID.CHARGE);
        }
        return -1;
    }

    protected override void Awake() {
        base.Awake();
    }

    /// <summary>
    /// Does nothing when the requested tab is already current.
    /// </summary>
    public void SetCurTab(TabID id) {
        if (tab_group.CrtID != (int)id) {
            tab_group.SetDefaultValue((int)id);
            OnClickTab((int)id);
        }
    }

    protected override void OnClickTabBanned (int tabID)
    {
        base.OnClickTabBanned(tabID);
        if (tabID == (int)TabID.CHARGE) {
            // The pending purchase may have finished since the ban, so the tab is unbanned instead
            // of showing the notice.
            if (string.IsNullOrEmpty(PurchaseBridge.pendingPurchaseID)) {
                UnbanTab((int)TabID.CHARGE);
            } else {
                GameObject itemInfoObj = MyPage.RootPopUp("ItemInfoWin");
                if (itemInfoObj != null) {
                    ItemInfoPopup itemInfo = itemInfoObj.GetComponent<ItemInfoPopup>();
                    if (itemInfo != null) {
                        string title = Localization.Get("purchase-info-title");
                        string content = Localization.Format("purchase-info-content", PurchaseBridge.pendingPurchaseID);
                        itemInfo.lbl_content.width = 400;
                        itemInfo.Init(title, content, tab_group.spr_tab_array[tabID].transform.position, true);
                    }
                }
            }
        }
    }

    protected override void OnEnter() {
        base.OnEnter();
        // Removing before adding keeps a single OnCharge subscription across repeated entries.
        WebSocketClient.instance.onCharge -= OnCharge;
        WebSocketClient.instance.onCharge += OnCharge;
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.GOTO_SHOP_PAGE);
    }

    void OnDisable() {
        if (WebSocketClient.instance != null) {
            WebSocketClient.instance.onCharge -= OnCharge;
        }
        // Releases only the first GoodyTab found among the tab views.
        foreach (var item in tab_views) {
            if (item is GoodyTab) {
                GoodyTab ct = item as GoodyTab;
                ct.OnRelease();
                break;
            }

        }
    }

    void ShowLoading() {
        Loading.Show(Localization.Get("purchasing"));
        // The overlay always appears, but the timeout coroutine is started only when this
        // component is active, since Unity cannot start coroutines on an inactive object.
        if (!isActiveAndEnabled) return;
        if (loadingTimer != null) StopCoroutine(loadingTimer);
        // The timeout is 2 seconds when M4399_Enabled is set, and otherwise comes from config,
        // defaulting to 30.
        var loadingDelay = BuildSettings.instance.M4399_Enabled ? 2 : Grid.GetGameConfig("purchase_loading_seconds", 30);
        loadingTimer = StartCoroutine(LoadingTimeout(loadingDelay));
    }

    void HideLoading() {
        if (loadingTimer != null) StopCoroutine(loadingTimer);
        loadingTimer = null;
        Loading.Hide();
    }

    /// <summary>
    /// Hides the overlay if neither the purchase callback nor a charge event closes it first.
    /// </summary>
    IEnumerator LoadingTimeout(float seconds) {
        yield return new WaitForSeconds(seconds);
        Loading.Hide();
        loadingTimer = null;
    }

    public static void Purchase(string targetId, PurchaseProduct product) {
        PurchaseBridge.userId = targetId;

        if (Application.platform == RuntimePlatform.Android) {
            // On Android, when the "transfer" setting is 1 (the default) and charging is disabled,
            // the player is offered the FullBuild app, and the purchase is not attempted.
            if (BraneVioConfig.GetInt("transfer", 1) == 1 && !BuildSettings.instance.IsChargeEnabled) {  
                MobileNative.Alert(string.Empty, Localization.Get("transfer-popup"),
                    Localization.Get("btn-yes"), () => {
                        string FullBuild = BraneVioConfig.FullBuild;
                        if (!string.IsNullOrEmpty(FullBuild)) {
                            MobileNative.ShowApp(FullBuild);
                        }
                    }, Localization.Get("btn-no"), null);
                return;
            }
        }
        
        instance.ShowLoading();
        // The callback hides the loading overlay on both success and failure. A user cancel stays
        // silent, three provider codes show fixed messages, and any other failure shows the
        // generic text followed by the info string.
        PurchaseBridge.PurchaseConsumableProduct(product, (bool success, string info) => {
            print(product.id + " success: " + success + " info: " + info);
            instance.HideLoading();
            if (!success) {
                if (info == "VerifyCancelled") {
                    Alert.Init(Localization.Get("purchase-cancel"));
                } else if (info == "UserCancelled") {
                } else {
                    string str;
                    if (info == "PurchaseErrorAli") {
                        str = "支付失败！请检查支付宝是否正常或升级到新版支付宝！";
                    } else if (info == "PurchaseErrorWX") {
                        str = "支付失败！请检查微信是否正常或升级到新版微信！";
                    } else if (info == "PurchaseErrorQQ") {
                        str = "支付失败！请检查QQ是否正常或升级到新版QQ！";
                    } else {
                        str = Localization.Get("purchase-error") + "\n" + info;
                    }
                    Alert.Init(str);
                }
            }
        });
    }

    void OnCharge(IDictionary<string, object> data) {
        // Events carrying "charge_sender" leave the loading overlay open.
        if (data.ContainsKey("charge_sender")) 
            return;
        HideLoading();
    }
}
