/*
 * List cell for one hero skin with a single action button. Init checks the player's hero data: an
 * equipped skin gets Unload, an owned skin gets Load, and any other skin gets Purchase, priced
 * from the shop product whose id is the skin property id plus 30000. The chosen action is stored
 * in cmd, and OnClickButton acts on it. After a purchase, or a successful select reply from the
 * server, the cell calls Init again to redraw.
 */
using UnityEngine;
using System;

public class SkinCell : MonoBehaviour
{
    public UISprite icon;
    public UILabel button_txt;
    public UIButton button;

    HeroSkinProperty skinProperty;

    private enum CMD
    {
        None,
        Purchase,
        Load,
        Unload,
    }

    CMD cmd;

    void Awake()
    {
        button.onClick.Add(new EventDelegate(OnClickButton));
    }

    public void Init(HeroSkinProperty skinProperty)
    {
        this.skinProperty = skinProperty;

        // Hero 1001 with skin 2 gives the sprite "troop_1001_2".
        icon.spriteName = string.Format("troop_{0}_{1}", skinProperty.hero_id.ToString(), skinProperty.skin_id.ToString());
        button.isEnabled = true;
        // The player's heroList must hold an entry for this hero id.
        HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList[skinProperty.hero_id];

        // A null skinList counts as owning no skins.
        bool hasSkin = heroInfo.skinList != null && Array.Exists(heroInfo.skinList, element => element == skinProperty.skin_id);
        bool isSelected = (heroInfo.skinId == skinProperty.skin_id);

        cmd = CMD.None;
        // Equipped is checked first, so the equipped skin shows Unload even if it is missing from
        // skinList.
        if (isSelected)
        {
            cmd = CMD.Unload;
            button.normalSprite = "friends_btn_del";
            button_txt.text = Localization.Get("unload-pet-text");
        }
        else if (hasSkin)
        {
            cmd = CMD.Load;
            button.normalSprite = "friends_btn_watch";
            button_txt.text = Localization.Get("load-pet-text");
        }
        else
        {
            cmd = CMD.Purchase;
            // Skin property id 5 maps to product 30005. OnClickButton uses the same offset when
            // buying.
            ShopProductInfo productInfo = Grid.GetProduct(skinProperty.id + 30000);
            if (productInfo != null)
            {
                string currencySymbol = string.Empty;
                int currencyPrice = 0;

                button.normalSprite = "friends_btn_invite";
                currencySymbol = productInfo.currency.symbol;
                currencyPrice = productInfo.currency.num;
                button_txt.text = currencySymbol + currencyPrice;
            }
            else
            {
                button_txt.text = Localization.Get("can-not-purchase");
                // With no product, cmd stays Purchase, but the disabled button keeps it from being
                // clicked.
                button.isEnabled = false;
            }
        }
    }

    void OnClickButton()
    {
		SoundManager.PlaySFX("Sounds/sfx/decide");

        if (cmd == CMD.Purchase)
        {
            // After a purchase, the callback re-runs Init so the cell moves from Purchase to Load.
            PurchaseWin.Init(skinProperty.id + 30000, () => { this.Init(skinProperty); }, null, null);
        }
        else
        {
            // Unloading sends skin id 0.
            int skinId = (cmd == CMD.Unload) ? 0 : skinProperty.skin_id;
            WebSocketClient.instance.SelectSkin(skinProperty.hero_id, skinId, (s) =>
            {
                // Only a successful reply refreshes the cell. On failure it keeps its current
                // state and returns false.
                if (s)
                {
                    Init(skinProperty);
                    return true;
                }

                return false;
            }
            );
        }
    }

};
