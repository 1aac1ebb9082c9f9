using UnityEngine;

/// <summary>
/// "ItemInfoWin" 物品/说明浮窗: 显示在触点附近; clickToClose 时点空白处关闭, 否则由调用者在松手时关闭
/// </summary>
public class ItemInfoPopup : MonoBehaviour
{
    public UILabel lbl_title;
    public UILabel lbl_content;
    public UISprite spr_bg;
    public UIWidget cover;

    void Awake()
    {
        UIEventListener.Get(cover.gameObject).onClick = OnClickCover;
    }

    public void Init(string title, string content, Vector3 position, bool clickToClose = false)
    {
        lbl_title.text = title;
        lbl_content.text = content;
        spr_bg.height = lbl_content.height + 80;
        spr_bg.transform.position = position;
        cover.gameObject.SetActive(clickToClose);
    }

    /// <summary>
    /// tag: 道具id | "troopN" | "petN" | "c" | "g" | 其它本地化键; level: 品质(0 为无)
    /// </summary>
    public void Init(object tag, int level, Vector3 position)
    {
        string title;
        string content;
        if (tag is int)
        {
            ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty((int)tag);
            title = Localization.Get(prop.name);
            content = prop.GetDescribtion();
        }
        else
        {
            title = Localization.Get((string)tag);
            content = Localization.Get((string)tag + "-desc");
        }
        if (level > 0 && level <= MyUtils.quality_colors.Length)
        {
            title = MyUtils.quality_colors[level - 1] + title + "[-]";
        }
        Init(title, content, position, false);
    }

    void OnClickCover(GameObject go)
    {
        MyPage.RootPopDown("ItemInfoWin");
    }
}
