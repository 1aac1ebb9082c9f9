using UnityEngine;

/// <summary>
/// 战斗中的玩家头像; 单机关卡里的 NPC 不能点开信息
/// </summary>
public class PlayerHUDInfo : MonoBehaviour
{
    public UISprite hero_spr;
    public UILabel name_txt;
    public UISprite country_spr;

    [HideInInspector]
    public PlayerSyncData playerData;
    [HideInInspector]
    public bool isSpecialNPC;

    public void Initial(PlayerSyncData data)
    {
        playerData = data;
        isSpecialNPC = data.ai && data.playerUserId >= int.MaxValue - 1;
        hero_spr.spriteName = string.Format("troop_{0}_circle", data.currentHero);
        name_txt.text = data.playerNickName;
        country_spr.spriteName = MyUtils.GetCountrySprite(data.country, country_spr.atlas);
    }
}
