using System;
using UnityEngine;

// 英雄的一个装备栏位
public class EquipPos : MonoBehaviour
{
    public string pos;
    public IconBase icon;
    public GameObject lock_obj;

    [HideInInspector]
    public int heroId;
    public Action<string> onClickEquip;

    private string uid;      // null: 未解锁
    private bool canUnlock;

    public void Init(int heroId, string uid = null, bool canUnlock = false)
    {
        this.heroId = heroId;
        this.uid = uid;
        this.canUnlock = canUnlock;
        lock_obj.SetActive(uid == null);

        ItemInfo item = string.IsNullOrEmpty(uid) ? null : Singleton<PlayerData>.Instance.FindItemByUid(uid);
        if (item != null)
            icon.SetItemInfo(item);
        else
            icon.SetEmpty();
    }

    void OnClick()
    {
        if (uid != null)
        {
            if (onClickEquip != null)
                onClickEquip(pos);
        }
        else if (canUnlock)
        {
            string price = Grid.GetEquipPosConfig(pos).price;
            PurchaseWin.Init2(ShopPage.PRODUCT_EQUIP_POS, Localization.Get("equip"),
                string.Format("({0})", price[0]), int.Parse(price.Substring(2)), this);
        }
    }
}
