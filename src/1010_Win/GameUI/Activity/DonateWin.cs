/*
 * Implements a quantity-picker dialog in which a slider and +/- buttons choose an integer between
 * a minimum and a maximum, and a label shows that amount and optionally a converted amount. Awake
 * wires the controls. One of the Initial overloads must run before each use; it clears any
 * adjust-info state, so ShowAdjustInfo has to be called after it. Confirm passes the chosen value
 * to the stored handler and hides the dialog.
 */
using UnityEngine;

public class DonateWin : MonoBehaviour 
{

	public UILabel title_text;
	public UILabel num_txt;
	public UILabel num2_txt;
	public UIButton exit_btn;
	public UIButton confrim_btn;
	public UIButton add_btn;
	public UIButton dec_btn;
	public UISlider slider;
	public UISprite type_icon;          // 图标材质设置
	public UISprite sprAdjustInfo;      // 状态修正提示图标


	private System.Action<int> donate_handler = null;
	private int max_value = 0;
	private int min_value = 0;
	protected int value = 0;

	string type1 = "";
	string type2 = "";
    float typeRate = 0;

    /// <summary>
    /// Stays -1 until ShowAdjustInfo runs; every Initial call resets it.
    /// </summary>
    private int customID = -1;          // TroopAdjust ID
    private int originalNum = -1;       // 原始数量的比较

	protected virtual void Awake()
	{
		exit_btn.onClick.Add(new EventDelegate(OnClickExit));
		confrim_btn.onClick.Add(new EventDelegate(OnClickConfrim));
		add_btn.onClick.Add(new EventDelegate(OnClickAdd));
		dec_btn.onClick.Add(new EventDelegate(OnClickDec));
        slider.onChange.Add(new EventDelegate(OnSliderChanged));

        if (sprAdjustInfo != null)
        {
            UIEventListener.Get(sprAdjustInfo.gameObject).onPress = OnPressAdjustInfo;
        }
	}
	
	/// <summary>
	/// Leaves typeRate untouched, so converted amounts use the rate from an earlier call, or 0 if
	/// none was set.
	/// </summary>
	public void Initial(string title, string sprName, int maxValue, int minValue, System.Action<int> handler, float defaultSlider = 1.0f, string t2 = "")
	{
        _resetAdjustInfo();

		num_txt.gameObject.SetActive (false);

		if (type_icon != null)
		{
			type_icon.gameObject.SetActive(false);
		}

		num2_txt.gameObject.SetActive (true);
		type1 = sprName;
		type2 = t2;



		slider.value = defaultSlider;
		max_value = maxValue;
		min_value = minValue;
		
		// Only the minimum is replaced; maxValue is kept as given.
		if (minValue > maxValue) {
			min_value = 1;	
		}
		
		donate_handler = handler;
		RefreshNumber();
		title_text.text = title;

	}

    public void Initial(string title, string sprName1, string sprName2, float rate, int maxValue, int minValue, float sliderValue, System.Action<int> handler)
    {
        _resetAdjustInfo();

        type1 = sprName1;
        type2 = sprName2;
        typeRate = rate;

        num_txt.gameObject.SetActive (false);

        if (type_icon != null)
        {
            type_icon.gameObject.SetActive(false);
        }

        num2_txt.gameObject.SetActive (true);

        slider.value = sliderValue;
        if (minValue > maxValue)
        {
            minValue = 1;	
        }
        max_value = maxValue;
        min_value = minValue;
        donate_handler = handler;
        RefreshNumber();

        title_text.text = title;

    }

    /// <summary>
    /// Call this after Initial, because Initial hides the icon and clears both values.
    /// </summary>
    public void ShowAdjustInfo(int originalNum, int troopID)
    {
        customID = troopID;
        this.originalNum = originalNum;

        if (sprAdjustInfo != null)
        {
            sprAdjustInfo.gameObject.SetActive(true);
        }

        RefreshNumber();
    }

    private void _resetAdjustInfo()
    {
        if (sprAdjustInfo != null)
        {
            sprAdjustInfo.gameObject.SetActive(false);
        }

        customID = -1;
        originalNum = -1;
    }

	protected virtual void OnSliderChanged()
	{
		RefreshNumber();
	}
	
	private void RefreshNumber()
	{
		// Maps the slider position 0..1 onto min..max and rounds up, e.g. min 1, max 10, slider
		// 0.5 gives 0.5*9+1 = 5.5, so 6.
		value = Mathf.CeilToInt(slider.value * (max_value - min_value) + min_value);
		if (string.IsNullOrEmpty(type2))
		{
			num2_txt.text = type1 + value;
		}
        else if (type2.Equals("(sig)"))
        {
            num2_txt.text = string.Format("{0} = {1}", type1 + (int)(value * typeRate), type2 + value);
        }
        else
        {
			num2_txt.text = string.Format("{0} = {1}", type1 + value, type2 + (int)(value * typeRate));
		}

        // When an original count is known, the text is rebuilt to show originalNum*value struck
        // out in red, followed by the rate-based amount.
        if (originalNum > 0)
        {
			num2_txt.text = string.Format("{0} = [ff3333][s]{1}[/s][-]  {2}", type1 + value, type2 + originalNum * value, type2 + (int)(value * typeRate));
        }
	}
	
	private void OnClickConfrim()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		if (donate_handler != null)
		{
			donate_handler(value);
		}
		gameObject.SetActive(false);
	}
	
	private void OnClickAdd()
	{
		// The value moves by one and is then mapped back onto the slider; the slider's change
		// event refreshes the label.
		if (value >= max_value) return;
		value++;
		SetSlider();
	}
	
	private void OnClickDec()
	{
		if (value <= min_value) return;
		value--;
		SetSlider();
	}
	
	private void SetSlider()
	{
		// Reverses the RefreshNumber mapping, e.g. value 6 with min 1 and max 10 gives 5/9 ≈
		// 0.556.
		slider.value = (float)(value - min_value) / (float)(max_value - min_value);
	}
	
	private void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		gameObject.SetActive(false);
	}

    private void OnPressAdjustInfo(GameObject go, bool pressed)
    {
        // The popup opens only when the stored ID is currently under troop adjustment. Pressing
        // shows the expiry info at the icon, and releasing closes it.
        if (!Grid.InTroopAdjust(customID)) return;

        if (pressed)
        {
            var obj = MyPage.RootPopUp("ItemInfoWin");
            var wnd = obj.GetComponent<ItemInfoPopup>();
            if (wnd != null)
            {
                string info = Localization.Get("balance-tweak");
                wnd.Init(info, MyUtils.AdjustExpireFormat(Grid.GetAdjustExpire(customID)), go.transform.position);
            }
        }
        else
        {
            MyPage.RootPopDown("ItemInfoWin");
        }
    }
}
