/*
 * One product row in the charge shop. Init copies the product's icon, title, price and description
 * text. When targetId is 0 and a type-18 activity exists, a first-charge bonus may replace the
 * product's extra amount. The description adds a VIP share of that extra when the VIP value is
 * non-empty. OnClick passes this row to the onClick delegate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ChargeItem : MonoBehaviour
{
    public PurchaseProduct product;

    public string productId;
    public UISprite icon;
    public UILabel itemName_txt;
    public UILabel price_txt;
    public UILabel itemDes_txt;

    public UISprite firstCharge;
    public UILabel[] lblCharges;

    /// <summary>
    /// Invoked from OnClick, which NGUI calls on this object's click.
    /// </summary>
    public Action<ChargeItem> onClick;
  
    //以下信息从兑换商品表配置中获取
    public double cash;
    public double amount;

    public void Init(PurchaseProduct product, int targetId)
    {
        this.product = product;

        productId = product.id;

        icon.spriteName = product.icon;

        itemName_txt.text = Localization.Format(product.title, product.amount);
        price_txt.text = product.priceString;
        int extra = product.extra;
        firstCharge.gameObject.SetActive(false);
        if (targetId == 0)
        {
            ActivityInfo act = Grid.GetActivityByType(18);
            if (act != null)
            {
                int count = 0;
                // The record maps chargeId to a count, and a product with no entry counts as 0.
                if (Singleton<PlayerData>.Instance.activity.ContainsKey(act.id))
                {
                    Dictionary<int, int> recordDic = DataParser.ToObject<Dictionary<int, int>>(Singleton<PlayerData>.Instance.activity[act.id]);
                    if (recordDic.ContainsKey(product.chargeId))
                    {
                        count = recordDic[product.chargeId];
                    }
                }

                Dictionary<string, float> para = DataParser.DeserializeObject<Dictionary<string, float>>(act.value1);
                // value1 must contain "times" and "ratio", or the lookup throws. The limit is
                // times rounded up.
                int limit = Mathf.CeilToInt(para["times"]);
                float ratio = para["ratio"];
                if (count < limit)
                {
                    // Within the limit, the bonus is the product amount times the ratio,
                    // truncated. For example, amount 60 and ratio 0.5 give 30.
                    extra = (int)(product.amount * ratio);

                    // The three labels are laid out in a row from (-47, 13), each placed at the
                    // previous one's width. The middle label shows the remaining count, so times 3
                    // with count 1 shows 2.
                    Vector3 pos = new Vector3(-47, 13, 0);
                    lblCharges[0].transform.localPosition = pos;

                    pos.x += lblCharges[0].width;
                    lblCharges[1].text = string.Format("[b]{0}", limit - count);
                    lblCharges[1].transform.localPosition = pos;

                    pos.x += lblCharges[1].width;
                    lblCharges[2].transform.localPosition = pos;
                    firstCharge.gameObject.SetActive(true);
                }
            }
        }
        
        string vipExtra = Grid.GetVIPRightsValue(Singleton<PlayerData>.Instance.charge, VIPRights.charge_extra);
        String des = string.Format("(c){0}", extra);
        if (!String.IsNullOrEmpty(vipExtra))
        {
            // The VIP part is extra times the VIP value, truncated. For example, extra 30 and
            // "0.1" give "(c)30+(c)3".
            des = string.Format("(c){0}+(c){1}", extra, (int)(extra * Convert.ToDouble(vipExtra)));
        }
        itemDes_txt.text = Localization.Format(product.description, des);

        cash = product.rmb;
        amount = product.amount;
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(this);
        }
    }
}
