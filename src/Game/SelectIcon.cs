using UnityEngine;

/// <summary>
/// 背包格子: 多选(分解)时显示勾选标记
/// </summary>
public class SelectIcon : IconBase
{
    public UISprite spr_select;

    public bool isSelect
    {
        get { return spr_select.gameObject.activeSelf; }
        set { spr_select.gameObject.SetActive(value); }
    }
}
