using UnityEngine;

/// <summary>
/// 英雄血条, 每帧跟随玩家英雄的血量百分比
/// </summary>
public class HeroHealthBar : MonoBehaviour
{
    public UISprite hp_bar;
    public UILabel name_txt;

    private PlayerSyncData data;

    public void Initial(PlayerSyncData playerData)
    {
        data = playerData;
        name_txt.text = data.playerNickName;
        hp_bar.fillAmount = data.hp;
    }

    void Update()
    {
        if (data != null)
        {
            hp_bar.fillAmount = data.hp;
        }
    }
}
