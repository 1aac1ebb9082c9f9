using System;
using UnityEngine;

/// <summary>
/// 兵种/英雄详情面板的基类: 名字和图标, 选择/升级(购买)按钮, 打开关闭
/// </summary>
public class EntityInfoTab : MonoBehaviour
{
    public UILabel name_txt;
    public TroopIcon icon;
    public UIButton btn_select;
    public UILabel select_txt;
    public UIButton btn_upgrade;
    public UILabel upgrade_txt;
    public UIButton btn_close;

    protected int crt_id = -1;
    protected TroopArrayTab parent_page;

    private bool is_open;
    private Action<GameObject> on_exit;

    public int CrtID
    {
        get { return crt_id; }
    }

    protected virtual void Awake()
    {
        parent_page = GetComponentInParent<TroopArrayTab>();
        btn_select.onClick.Add(new EventDelegate(OnClickSelect));
        btn_upgrade.onClick.Add(new EventDelegate(OnClickUpgrade));
        btn_close.onClick.Add(new EventDelegate(OnClickClose));
    }

    public bool IsOpen()
    {
        return is_open;
    }

    public void OpenView()
    {
        is_open = true;
        gameObject.SetActive(true);
    }

    public void CloseView()
    {
        if (!is_open)
        {
            return;
        }
        is_open = false;
        gameObject.SetActive(false);
        OnClose();
        if (on_exit != null)
        {
            on_exit(gameObject);
        }
    }

    void OnClickClose()
    {
        CloseView();
        if (parent_page != null)
        {
            parent_page.ClearID();
        }
    }

    // 不经过关闭流程直接收起(切页面时)
    public void SuddenClose()
    {
        is_open = false;
        gameObject.SetActive(false);
        OnSuddenClose();
    }

    public void SetExitCallback(Action<GameObject> callback)
    {
        on_exit = callback;
    }

    public virtual void RefreshInfo(int troopID)
    {
        crt_id = troopID;
        EnetityInfo info = GetEntityInfo(troopID);
        name_txt.text = Localization.Get(info.name);
        icon.SetTroopID(troopID, true);
    }

    protected virtual EnetityInfo GetEntityInfo(int id)
    {
        return Grid.GetEnetityInfoByID(id);
    }

    protected virtual EnetityInfo GetBattleEntityInfo(int id)
    {
        return Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, id, 1);
    }

    protected virtual void OnClickSelect()
    {
    }

    protected virtual void OnClickUpgrade()
    {
    }

    protected virtual void OnClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
    }

    protected virtual void OnSuddenClose()
    {
    }

    protected void OnPurchaseFinished()
    {
        RefreshInfo(crt_id);
        if (parent_page != null)
        {
            parent_page.OnPurchaseEntity();
        }
    }
}
