/*
 * A login and registration window that starts by offering guest login, account login or
 * registration, then hands phone or email entry to a LoginByAccount panel. Init always resets it
 * to ROOT with the mode buttons showing and the account panel hidden, and SetMode switches which
 * buttons and titles are visible. The click handlers pick the panel's account type from crtMode,
 * so SetMode must store the mode before any handler runs. Each path closes the page with
 * MyPage.RootPopDown, and then calls onComplete: always for a guest, and only on success for the
 * account panel.
 */
using System;
using UnityEngine;

public class RegisterWin : MonoBehaviour
{
	/// <summary>
	/// Screens the window can show: ROOT offers guest, register and login; the two SELECT modes
	/// offer phone or email.
	/// </summary>
	public enum Mode
	{
		ROOT,
		SELECT_LOGIN_MODE,
		SELECT_REGISTER_MODE
	}

	/// <summary>
	/// Cached by the instance getter on first use, so the static Init can reach the scene object.
	/// </summary>
	private static RegisterWin _instance;

	public UIButton btn_guest;

	public UIButton btn_phone;

	public UIButton btn_email;

	public UIButton btn_register;

	public UIButton btn_login;

	public UIButton btn_close;

	public UILabel lbl_email;

	public UILabel lbl_phone;

	public UILabel lbl_title;

	public UIInput input_account;

	private RegisterWin.Mode crtMode;

	public GameObject loginModes;

	public LoginByAccount loginByAccount;

	public Action onComplete;

	/// <summary>
	/// Looks the window up through HUD only while the cache is null, so later calls reuse the same
	/// object.
	/// </summary>
	private static RegisterWin instance
	{
		get
		{
			if (RegisterWin._instance == null)
			{
				RegisterWin._instance = HUD.instance.FindObject<RegisterWin>();
			}
			return RegisterWin._instance;
		}
	}

	private void Start()
	{
		this.btn_guest.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.ClickGuestLogin)));
		this.btn_phone.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.ClickPhoneLogin)));
		this.btn_email.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.ClickEmailLogin)));
		this.btn_register.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.ClickRegisterNewAccount)));
		this.btn_login.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.ClickUseAccountLogin)));
		this.btn_close.onClick.Add(new EventDelegate(new EventDelegate.Callback(this.ClickClose)));
	}

	/// <summary>
	/// Every time the window is shown, it goes back to the ROOT screen, whatever screen it was on
	/// when it was hidden.
	/// </summary>
	private void OnEnable()
	{
		RegisterWin.Init();
	}

	public void OnEnter()
	{
	}

	public static void Init()
	{
		RegisterWin.instance.loginModes.SetActive(true);
		RegisterWin.instance.loginByAccount.gameObject.SetActive(false);
		RegisterWin.instance.SetMode(RegisterWin.Mode.ROOT);
	}

	/// <summary>
	/// Sets button visibility for the chosen mode; in both SELECT modes it may jump straight into
	/// the email panel.
	/// </summary>
	public void SetMode(RegisterWin.Mode mode)
	{
		// Must be assigned first, because ClickEmailLogin below reads crtMode to choose Login or
		// EmailRegister.
		this.crtMode = mode;
		if (this.crtMode == RegisterWin.Mode.ROOT)
		{
			this.btn_guest.gameObject.SetActive(true);
			this.btn_phone.gameObject.SetActive(false);
			this.btn_email.gameObject.SetActive(false);
			this.btn_register.gameObject.SetActive(true);
			this.btn_login.gameObject.SetActive(true);
			this.lbl_title.text = Localization.Get("login-method", true);
		}
		else if (this.crtMode == RegisterWin.Mode.SELECT_REGISTER_MODE)
		{
			this.btn_guest.gameObject.SetActive(false);
			this.btn_phone.gameObject.SetActive(true);
			this.btn_email.gameObject.SetActive(true);
			this.btn_register.gameObject.SetActive(false);
			this.btn_login.gameObject.SetActive(false);
			this.lbl_email.text = Localization.Get("register-by-email", true);
			this.lbl_phone.text = Localization.Get("register-by-phone", true);
			// Non-Chinese builds skip the phone/email choice and open the email registration panel
			// at once.
			if (!BuildSettings.instance.IsChinese)
			{
				this.ClickEmailLogin();
			}
			this.lbl_title.text = Localization.Get("btn-register", true);
		}
		else if (this.crtMode == RegisterWin.Mode.SELECT_LOGIN_MODE)
		{
			this.btn_guest.gameObject.SetActive(false);
			this.btn_phone.gameObject.SetActive(true);
			this.btn_email.gameObject.SetActive(true);
			this.btn_register.gameObject.SetActive(false);
			this.btn_login.gameObject.SetActive(false);
			// Login mode always opens the account panel with type Login, so the phone/email
			// buttons behind it are hidden straight away.
			this.ClickEmailLogin();
			this.lbl_title.text = Localization.Get("login-method", true);
			// Prefills the account field with the last used email, or with the last used phone
			// when no email is stored.
			if (!string.IsNullOrEmpty(AccountData.UsedEmail) || !string.IsNullOrEmpty(AccountData.UsedPhone))
			{
				this.input_account.value = ((!string.IsNullOrEmpty(AccountData.UsedEmail)) ? AccountData.UsedEmail : AccountData.UsedPhone);
				this.input_account.label.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Guest login uses the device UDID as the account device and finishes without a server form.
	/// </summary>
	private void ClickGuestLogin()
	{
		AccountData.Device = AccountData.UDID;
		MyPage.RootPopDown(string.Empty);
		if (this.onComplete != null)
		{
			this.onComplete();
		}
	}

	/// <summary>
	/// Opens the account panel as Login in login mode, and as PhoneRegister otherwise.
	/// </summary>
	private void ClickPhoneLogin()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		this.loginByAccount.gameObject.SetActive(true);
		if (this.crtMode == RegisterWin.Mode.SELECT_LOGIN_MODE)
		{
			this.loginByAccount.SetAccountType(LoginByAccount.AccountType.Login);
		}
		else
		{
			this.loginByAccount.SetAccountType(LoginByAccount.AccountType.PhoneRegister);
		}
		// This callback replaces any earlier one, so only the most recently opened flow reports
		// back.
		this.loginByAccount.onComplete = delegate(bool success)
		{
			MyPage.RootPopDown(string.Empty);
			if (success && this.onComplete != null)
			{
				this.onComplete();
			}
		};
		this.loginModes.SetActive(false);
	}

	private void ClickEmailLogin()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		this.loginByAccount.gameObject.SetActive(true);
		if (this.crtMode == RegisterWin.Mode.SELECT_LOGIN_MODE)
		{
			this.loginByAccount.SetAccountType(LoginByAccount.AccountType.Login);
		}
		else
		{
			this.loginByAccount.SetAccountType(LoginByAccount.AccountType.EmailRegister);
		}
		this.loginByAccount.onComplete = delegate(bool success)
		{
			MyPage.RootPopDown(string.Empty);
			if (success && this.onComplete != null)
			{
				this.onComplete();
			}
		};
		this.loginModes.SetActive(false);
	}

	/// <summary>
	/// Opens the account panel already in Login mode with the given account filled in.
	/// ForgetPassword is started before onComplete is assigned, so if it finished at once it would
	/// reach the earlier callback.
	/// </summary>
	public void ForgetPassword(string account)
	{
		this.loginModes.SetActive(false);
		this.loginByAccount.gameObject.SetActive(true);
		this.loginByAccount.SetAccountType(LoginByAccount.AccountType.Login);
		this.input_account.value = account;
		this.loginByAccount.ForgetPassword(account);
		this.loginByAccount.onComplete = delegate(bool success)
		{
			MyPage.RootPopDown(string.Empty);
			if (success && this.onComplete != null)
			{
				this.onComplete();
			}
		};
	}

	private void ClickUseAccountLogin()
	{
		this.SetMode(RegisterWin.Mode.SELECT_LOGIN_MODE);
	}

	private void ClickRegisterNewAccount()
	{
		this.SetMode(RegisterWin.Mode.SELECT_REGISTER_MODE);
	}

	/// <summary>
	/// Closing only pops the page down and does not invoke onComplete.
	/// </summary>
	private void ClickClose()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown(string.Empty);
	}
}
