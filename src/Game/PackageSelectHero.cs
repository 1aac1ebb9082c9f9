using System;
using UnityEngine;

/// <summary>
/// 使用道具时选英雄/兵种的面板: 选中后把 id 交给 callback
/// </summary>
public class PackageSelectHero : MonoBehaviour
{
    public enum Mode
    {
        HeroTop,        // 已拥有的英雄
        HeroExchange,   // 未拥有的英雄
        TroopExchange,  // 未拥有的兵种
    }

    public UILabel title_txt;
    public TroopIcon temp_icon;
    public UIButton btn_close;

    [HideInInspector]
    public Action<int> callback;

    private ListContainer<TroopIcon> container;

    private const int COLUMN = 5;
    private const float CELL_SIZE = 110f;

    void Awake()
    {
        btn_close.onClick.Add(new EventDelegate(OnClickClose));
    }

    public void SetEnable(bool enable, string title, Mode mode)
    {
        gameObject.SetActive(enable);
        if (!enable)
        {
            return;
        }
        title_txt.text = title;
        if (container == null)
        {
            container = new ListContainer<TroopIcon>(temp_icon, true);
        }
        container.Reset();
        Vector3 origin = temp_icon.transform.localPosition;
        foreach (var kvp in Grid.enetityDic)
        {
            if (!IsCandidate(kvp.Value, mode))
            {
                continue;
            }
            TroopIcon icon = container.GetObject();
            container.MoveNext();
            icon.SetTroopID(kvp.Key, true);
            icon.SetClickCallback(OnClickIcon);
            int index = container.UsingCount - 1;
            icon.transform.localPosition = origin + new Vector3((index % COLUMN) * CELL_SIZE, -(index / COLUMN) * CELL_SIZE, 0f);
        }
        container.UnifyRest();
    }

    static bool IsCandidate(EnetityInfo info, Mode mode)
    {
        PlayerData player = Singleton<PlayerData>.Instance;
        if (mode == Mode.HeroTop)
            return info.IsHero() && player.HasHero(info.id);
        if (mode == Mode.HeroExchange)
            return info.IsHero() && !player.HasHero(info.id);
        return !info.IsHero() && !info.hidden && !player.HasTroop(info.id);
    }

    void OnClickIcon(GameObject go, int id)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        gameObject.SetActive(false);
        if (callback != null)
        {
            callback(id);
        }
    }

    void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        gameObject.SetActive(false);
    }
}
