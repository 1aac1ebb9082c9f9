using System;
using UnityEngine;

/// <summary>
/// 进度条上的进阶节点: 显示所需能量, 达到后点亮, 可点选
/// </summary>
public class ProcessBarPin : MonoBehaviour
{
    public UISprite spr_pin;
    public UILabel lbl_value;
    public GameObject go_selected;

    [HideInInspector]
    public int curID;

    Action<ProcessBarPin, int> onSelect;

    public bool isSelected
    {
        get { return go_selected.activeSelf; }
        set { go_selected.SetActive(value); }
    }

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick = OnClickPin;
    }

    public void Initial(int evo, int energy, int id, Action<ProcessBarPin, int> callback)
    {
        curID = id;
        onSelect = callback;
        lbl_value.text = evo.ToString();
        SetActive(energy > evo);
    }

    public void SetActive(bool active)
    {
        spr_pin.spriteName = active ? "pin_on" : "pin_off";
    }

    void OnClickPin(GameObject go)
    {
        if (onSelect != null)
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            onSelect(this, curID);
        }
    }
}
