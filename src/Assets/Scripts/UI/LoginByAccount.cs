/*
 * Drives a login/registration popup as a small state machine over the private Step enum:
 * SetAccountType or OnEnable picks the starting step, and the currentStep setter shows, hides and
 * relabels the input widgets for that step. OnClickNext validates the typed account and password,
 * then calls CloudNet to check whether the account exists before logging in or opening the
 * verify-code window. The code window reports back through OnVerifyCodeSuccess, which finishes
 * registration, password reset or device trust. Every server reply ends in OnSuccess or OnError.
 * OnError counts wrong passwords per account and locks that account locally, and both tables are
 * kept in PlayerPrefs as JSON.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

public class LoginByAccount : MonoBehaviour {
    /// <summary>
    /// Chooses the title and labels, the account input hint and keyboard, and the first step set by
    /// SetAccountType.
    /// </summary>
    public enum AccountType
    {
        Login,
        PhoneRegister,
        EmailRegister
    }
    /// <summary>
    /// Set only by SetAccountType. In PreRegister and Register it decides between the phone path
    /// and the email path.
    /// </summary>
    AccountType accountType;
    /// <summary>
    /// Invoked with true once a login, registration or reset finishes in OnSuccess, after the
    /// session has been stored.
    /// </summary>
    public Action<bool> onComplete;
    public UILabel title_lab;
    public UILabel account_lab;
    public UILabel verify_lab;
    public UIInput phone_input;
    public UIInput password_input;
    public UIInput password_reinput;
    public UILabel password_title_lab;
    public UIButton forgotPass_btn;
    public UIButton ok_btn;
    public UIButton close_btn;
    public UIButton verify_ok_btn;
    public UIButton verify_close_btn;

    UILabel ok_txt;
    /// <summary>
    /// Cached between clicks because server callbacks run later and read these fields, not the
    /// inputs. When the account input is hidden, account keeps its previous value.
    /// </summary>
    string account;
    string password;
    /// <summary>
    /// Maps an account to its count of consecutive wrong-password errors. A count is removed when
    /// it reaches 3 or when a login succeeds.
    /// </summary>
    Dictionary<string, int> passwordErrorCount = new Dictionary<string, int>();
    /// <summary>
    /// Maps an account to the local time when its lockout ends. Login refuses the account until
    /// that time.
    /// </summary>
    Dictionary<string, DateTime> accountLockDate = new Dictionary<string, DateTime>();
    /// <summary>
    /// The step that was current before the last change. OnVerifyCodeClose uses it to step back
    /// when the code window is closed.
    /// </summary>
    Step preStep;
    Step _currentStep;
    /// <summary>
    /// Must run after Awake, because the currentStep setter writes ok_txt, which Awake assigns.
    /// </summary>
    public void SetAccountType(AccountType type)
    {
        this.accountType = type;
        if (this.accountType == AccountType.Login)
        {
            this.title_lab.text = Localization.Get("btn-login", true);
            this.account_lab.text = Localization.Get("account", true);
            this.verify_lab.text = Localization.Get("verified-code", true);
            // Non-Chinese builds hint at email only. Chinese builds show a "phone/email" hint,
            // because CheckAccount accepts either one.
            if(!BuildSettings.instance.IsChinese)
                this.phone_input.defaultText = Localization.Get("bind-email-tip",true);
            else
                this.phone_input.defaultText = String.Format("{0}/{1}",Localization.Get("bind-phone-tip",true), Localization.Get("email", true));
            this.phone_input.keyboardType = UIInput.KeyboardType.Default;
            // Login starts directly at the password form. The two register types start at
            // PreRegister, which shows the re-enter password field.
            this.currentStep = Step.Login;
        }
        else if (accountType == AccountType.PhoneRegister)
        {
            this.title_lab.text = Localization.Get("register-by-phone", true);
            this.account_lab.text = Localization.Get("phone", true);
            this.verify_lab.text = Localization.Get("verified-code", true);
            this.phone_input.defaultText = Localization.Get("bind-phone-tip", true);
            this.phone_input.keyboardType = UIInput.KeyboardType.PhonePad;
            this.currentStep = Step.PreRegister;
        }
        else
        {
            this.title_lab.text = Localization.Get("register-by-email", true);
            this.account_lab.text = Localization.Get("email", true);
            this.verify_lab.text = Localization.Get("verified-code", true);
            this.phone_input.defaultText = Localization.Get("bind-email-tip", true);
            this.phone_input.keyboardType = UIInput.KeyboardType.EmailAddress;
            this.currentStep = Step.PreRegister;
        }
    }

    /// <summary>
    /// Init asks for an account only. The Pre* steps collect input before a server check. Register,
    /// ResetPassword and VerifyDevice wait for a verify code from HUD.instance.verifyCodeWin.
    /// </summary>
    enum Step
    {
        Init,
        Login,
        PreRegister,
        Register,
        PreResetPassword,
        ResetPassword,
        VerifyDevice
    }

    /// <summary>
    /// Every assignment saves the old value into preStep before switching, even when the value is
    /// the same. Register and ResetPassword have no branch, so the widgets stay as the step before
    /// left them.
    /// </summary>
    Step currentStep
    {
        get
        {
            return _currentStep;
        }
        set
        {
            preStep = _currentStep;
            _currentStep = value;
            // Init clears all three inputs, so any partly typed account or password is lost each
            // time the popup is enabled.
            if (_currentStep == Step.Init)
            {
                phone_input.gameObject.SetActive(true);
                phone_input.value = String.Empty;
                password_input.value = String.Empty;
                password_reinput.value = String.Empty;
                ok_txt.text = Localization.Get("btn-next", true);
                password_input.gameObject.SetActive(true);
                password_reinput.gameObject.SetActive(true);
                forgotPass_btn.gameObject.SetActive(false);
            }
            else if (_currentStep == Step.Login)
            {
                phone_input.gameObject.SetActive(true);
                ok_txt.text = Localization.Get("btn-login", true);
                password_input.gameObject.SetActive(true);
                password_reinput.gameObject.SetActive(false);
                forgotPass_btn.gameObject.SetActive(true);
                password_title_lab.text = Localization.Get("password", true);
            }
            else if (_currentStep == Step.PreRegister)
            {
                phone_input.gameObject.SetActive(true);
                ok_txt.text = Localization.Get("btn-register-login", true);
                password_input.gameObject.SetActive(true);
                password_reinput.gameObject.SetActive(true);
                password_input.GetComponent<Collider>().enabled = true;
                password_title_lab.text = Localization.Get("set-password", true);
            }
            else if (_currentStep == Step.PreResetPassword)
            {
                password_input.gameObject.SetActive(true);
                password_input.GetComponent<Collider>().enabled = true;
                forgotPass_btn.gameObject.SetActive(false);
                password_reinput.gameObject.SetActive(false);
                // When the socket is already connected, the account input is hidden. The reset
                // then uses the account passed to ForgetPassword, because OnClickNext reads the
                // account only from a visible input.
                if(WebSocketClient.instance.IsConnected){
                    ok_txt.text = Localization.Get("settings", true);
                    title_lab.text = Localization.Get("reset-password", true);
                    password_title_lab.text = Localization.Get("set-password", true);
                    phone_input.gameObject.SetActive(false);
                }
                else{
                    ok_txt.text = Localization.Get("btn-reset-password-login", true);
                    title_lab.text = Localization.Get("reset-password", true);
                    password_title_lab.text = Localization.Get("set-password", true);
                    phone_input.gameObject.SetActive(true);
                }
            }
            else if (_currentStep == Step.VerifyDevice)
            {
                phone_input.gameObject.SetActive(true);
                password_reinput.gameObject.SetActive(false);
                ok_txt.text = Localization.Get("btn-verify-device-login", true);
                forgotPass_btn.gameObject.SetActive(false);
            }
        }
    }

    void Awake()
    {
        // Both the main button and the verify button go to OnClickNext, which acts on the current
        // step rather than on which button was pressed.
        ok_btn.onClick.Add(new EventDelegate(OnClickNext));
        close_btn.onClick.Add(new EventDelegate(OnClickClose));
        // Awake runs before OnEnable, so ok_txt is set before OnEnable's currentStep = Init writes
        // to it.
        ok_txt = ok_btn.gameObject.GetChild(0).GetComponent<UILabel>();
        this.password_reinput.defaultText = Localization.Get("reinput-password", true);
        verify_ok_btn.onClick.Add(new EventDelegate(OnClickNext));
        verify_close_btn.onClick.Add(new EventDelegate(OnClickClose));
        forgotPass_btn.onClick.Add(new EventDelegate(OnClickForgotPass));

        // Restores the wrong-password counts and lockout times saved by OnError. With no saved
        // JSON, the empty dictionaries from the field initializers stay in place.
        string passwordErrorCountStr = PlayerPrefs.GetString("passwordErrorCount", string.Empty);
        if (!string.IsNullOrEmpty(passwordErrorCountStr))
        {
            this.passwordErrorCount = DataParser.DeserializeObject<Dictionary<string, int>>(passwordErrorCountStr);
        }
        passwordErrorCountStr = PlayerPrefs.GetString("accountLockDate", string.Empty);
        if (!string.IsNullOrEmpty(passwordErrorCountStr))
        {
            this.accountLockDate = DataParser.DeserializeObject<Dictionary<string, DateTime>>(passwordErrorCountStr);
        }
    }

    void OnEnable()
    {
        // Each time the popup is shown it resets to the account-only Init form.
        currentStep = Step.Init;
    }

    void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown();
    }

    void OnClickNext()
    {
        // A hidden account input keeps the account cached by ForgetPassword or OnClickForgotPass.
        if (phone_input.gameObject.activeSelf)
            account = phone_input.value;
        password = password_input.value;
        // Register, ResetPassword and VerifyDevice have no case here, so a click in those steps
        // does nothing. Those steps move on only through the verify-code callbacks.
        switch (currentStep)
        {
            case Step.Init:
                // Init only checks whether the account exists. A "login" reply moves to the
                // password form, and a "register" reply tells the user the account does not exist.
                if (!CheckAccount(account)) return;
                // The account kind picks the existence check: a Chinese phone number goes to
                // CheckPhone, and anything else that passed CheckAccount is treated as an email.
                if (MyUtils.IsChinesePhone(account))
                {
                    CloudNet.CheckPhone(account, (response) =>
                    {
                        if (response == "login")
                        {
                            currentStep = Step.Login;
                        }
                        else if (response == "register")
                        {
                            Alert.Init(Localization.Get("account-not-exist", true));
                        }
                    }, OnError);
                }
                else
                {
                    CloudNet.CheckEmail(account, (response) =>
                    {
                        if (response == "login")
                        {
                            currentStep = Step.Login;
                        }
                        else if (response == "register")
                        {
                            Alert.Init(Localization.Get("account-not-exist", true));
                        }
                    }, OnError);
                }
                break;
            case Step.Login:
                if (!CheckAccount(account)) return;
                if (!CheckPassword(password)) return;
                // Lockout check. If the lock time is still in the future, the remaining time is
                // shown and no request is sent. If it has passed, the entry is dropped and the
                // login goes ahead.
                if (accountLockDate.ContainsKey(account))
                {
                    if (accountLockDate[account] > DateTime.Now)
                    {
                        TimeSpan leftTimeSpan = accountLockDate[account] - DateTime.Now;
                        Alert.Init(Localization.Format("password-error-out", DataParser.GetLeftTime(leftTimeSpan)));
                        return;
                    }
                    else
                    {
                        accountLockDate.Remove(account);
                    }
                }
                CloudNet.Login(account, password, OnSuccess, OnError);
                break;
            case Step.PreResetPassword:
                if (!CheckAccount(account)) return;
                if (!CheckPassword(password)) return;

                // The new password is checked before the existence lookup. The verify code is
                // requested only for an existing account. The step is set to ResetPassword first,
                // so OnVerifyCodeSuccess knows which request to send.
                if (MyUtils.IsChinesePhone(account))
                {
                    CloudNet.CheckPhone(account, (response) =>
                    {
                        if (response == "login")
                        {
                            currentStep = Step.ResetPassword;
                            HUD.instance.verifyCodeWin.RequestNormal(account, OnVerifyCodeSuccess, OnVerifyCodeClose);
                        }
                        else if (response == "register")
                        {
                            Alert.Init(Localization.Get("account-not-exist", true));
                        }
                    }, OnError);
                }
                else
                {
                    CloudNet.CheckEmail(account, (response) =>
                    {
                        if (response == "login")
                        {
                            currentStep = Step.ResetPassword;
                            HUD.instance.verifyCodeWin.RequestNormal(account, OnVerifyCodeSuccess, OnVerifyCodeClose);
                        }
                        else if (response == "register")
                        {
                            Alert.Init(Localization.Get("account-not-exist", true));
                        }
                    }, OnError);
                }
                break;
            // Registration works the opposite way to login: a "login" reply means the phone or
            // email is already bound. A "register" reply moves to Register and requests a
            // registration code for the typed value.
            case Step.PreRegister:
                if (accountType == AccountType.PhoneRegister)
                {
                    if (!CheckPhoneNumber(account)) return;
                    if (!CheckPassword(password)) return;
                    if (!CheckPasswordSame()) return;
                    CloudNet.CheckPhone(account, (response) =>
                    {
                        if (response == "login")
                        {
                            Alert.Init(Localization.Get("phone-bound", true));
                        }
                        else if (response == "register")
                        {
                            currentStep = Step.Register;
                            HUD.instance.verifyCodeWin.RequestRegist(phone_input.value, OnVerifyCodeSuccess, OnVerifyCodeClose);
                        }
                    }, OnError);
                }
                else
                {
                    if (!CheckEmail(account)) return;
                    if (!CheckPassword(password)) return;
                    if (!CheckPasswordSame()) return;
                    CloudNet.CheckEmail(account, (response) =>
                    {
                        if (response == "login")
                        {
                            Alert.Init(Localization.Get("email-bound", true));
                        }
                        else if (response == "register")
                        {
                            currentStep = Step.Register;
                            HUD.instance.verifyCodeWin.RequestRegist(phone_input.value, OnVerifyCodeSuccess, OnVerifyCodeClose);
                        }
                    }, OnError);
                }
                break;
        }
    }

    /// <summary>
    /// Called by the verify-code window with the code the user entered. The current step, set just
    /// before the window opened, decides which CloudNet request uses the code.
    /// </summary>
    void OnVerifyCodeSuccess(string verifyCode)
    {
        switch (currentStep)
        {
            case Step.ResetPassword:
                if (MyUtils.IsChinesePhone(account))
                {
                    CloudNet.ResetPasswordByPhone(account, password, verifyCode, OnSuccess, OnError);
                }
                else
                {
                    CloudNet.ResetPasswordByEmail(account, password, verifyCode, OnSuccess, OnError);
                }
                break;
            case Step.Register:
                if (!CheckPassword(password)) return;
                if (accountType == AccountType.PhoneRegister)
                {
                    CloudNet.RegisterByPhone(account, password, verifyCode, OnSuccess, OnError);
                }
                else
                {
                    CloudNet.RegisterByEmail(account, password, verifyCode, OnSuccess, OnError);
                }
                break;
            case Step.VerifyDevice:
                // Device trust sends the Unity device name and device unique identifier together
                // with the code.
                CloudNet.VerifyTrustDevice(SystemInfo.deviceName, SystemInfo.deviceUniqueIdentifier, verifyCode, 0, OnSuccess, OnError);
                break;
        }
    }
    /// <summary>
    /// Closing the code window undoes the step change made before it opened. For example,
    /// PreRegister → Register, then close, goes back to PreRegister.
    /// </summary>
    void OnVerifyCodeClose()
    {
        currentStep = preStep;
    }
    /// <summary>
    /// Receives the JSON object reply of every successful request and closes the popup named
    /// "VerifyCodeWin". The reply is read as a string-to-object map.
    /// </summary>
    void OnSuccess(string data)
    {
        MyPage.RootPopDown("VerifyCodeWin");
        IDictionary<string, object> map = JsonConvert.DeserializeObject<IDictionary<string, object>>(data);
        if (map.ContainsKey("id"))
        {
            AccountData.Account = Convert.ToString(map["id"]);
        }
        // A reply that needs device verification stores the account id but returns before the
        // session is saved and before onComplete runs. The verify code it requests later comes
        // back through OnVerifyCodeSuccess in the VerifyDevice step.
        if (map.ContainsKey("need_verify"))
        {
            currentStep = Step.VerifyDevice;
            HUD.instance.verifyCodeWin.RequestUntrust(phone_input.value, OnVerifyCodeSuccess, OnVerifyCodeClose);
            return;
        }
        if (map.ContainsKey("session"))
        {
            AccountData.Session = Convert.ToString(map["session"]);
        }
        if (map.ContainsKey("trust_device"))
        {
            AccountData.UserTrust = Convert.ToString(map["trust_device"]);
        }
		HUD.instance.verifyCodeWin.ResetVerifyCodeRequest();
        if (onComplete != null)
        {
            onComplete(true);
        }
        // A completed login clears this account's wrong-password count and saves the reduced
        // table.
        if (passwordErrorCount.ContainsKey(account))
        {
            passwordErrorCount.Remove(account);
            PlayerPrefs.SetString("passwordErrorCount", DataParser.ObjectToJson(passwordErrorCount));
        }
    }

    /// <summary>
    /// Shows the error text for any failure. Only "password-is-error" changes the lockout state.
    /// </summary>
    void OnError(string error)
    {
        Alert.Init(Localization.Get(error,true));
        if (error.Equals("password-is-error"))
        {
            if (!passwordErrorCount.ContainsKey(account))
            {
                passwordErrorCount[account] = 0;
            }
            passwordErrorCount[account]++;
            // Example: the third wrong password in a row for an account removes its count and
            // locks it until now + 10 minutes. Both tables are then saved.
            if (passwordErrorCount[account] >= 3)
            {
                passwordErrorCount.Remove(account);
                accountLockDate[account] = DateTime.Now.AddMinutes(10);
                PlayerPrefs.SetString("accountLockDate", DataParser.ObjectToJson(accountLockDate));
            }
            PlayerPrefs.SetString("passwordErrorCount", DataParser.ObjectToJson(passwordErrorCount));
        }
    }

    /// <summary>
    /// Copies whatever is typed so far, so the reset form starts with the account already cached.
    /// </summary>
    void OnClickForgotPass()
    {
        account = phone_input.value;
        password = password_input.value;
        currentStep = Step.PreResetPassword;
    }

    /// <summary>
    /// Opens the reset form for a known account. When the socket is connected, the account input is
    /// hidden and this value is the one used.
    /// </summary>
    public void ForgetPassword(string account)
    {
        this.account = account;
        currentStep = Step.PreResetPassword;
    }

    bool CheckPhoneNumber(string phone)
    {
        if (!MyUtils.IsChinesePhone(phone))
        {
            Alert.Init(Localization.Get("phone-error", true));
            return false;
        }
        return true;
    }

    bool CheckEmail(string email)
    {
        if (!MyUtils.IsEmail(email))
        {
            Alert.Init(Localization.Get("email-error", true));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Accepts an account that is a Chinese phone number or an email. Anything else shows
    /// "account-error" and stops the action.
    /// </summary>
    bool CheckAccount(string account)
    {
        if (!MyUtils.IsChinesePhone(account) && !MyUtils.IsEmail(account))
        {
            Alert.Init(Localization.Get("account-error", true));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Compares the live input values, not the cached password field.
    /// </summary>
    bool CheckPasswordSame()
    {
        if (!password_input.value.Equals(password_reinput.value))
        {
            Alert.Init(Localization.Get("entered-password-differ", true));
            return false;
        }
        return true;
    }

    /// <summary>
    /// Rejects a password that holds any character with a code of 128 or above, so only ASCII
    /// passes. Example: "abc123" passes, while "pässword" shows "password-error-2". An empty
    /// password passes the character check and then fails with "password-error".
    /// </summary>
    public static bool CheckPassword(string password)
    {
        bool _hasTwoByteChar = false;
        char[] normalCharChrArray = password.ToCharArray();
        if (normalCharChrArray.Length != password.Length)
        {
            Debug.Log("Not Same Length!!");
            _hasTwoByteChar = true;
        }
        else
        {
            for (int i = 0; i < normalCharChrArray.Length; i++)
            {
                int nUnicode = normalCharChrArray[i];
                if (nUnicode < 0 || nUnicode >= 128)
                {
                    _hasTwoByteChar = true;
                    break;
                }
            }
        }
        if (_hasTwoByteChar)
        {
            Alert.Init(Localization.Get("password-error-2", true));
            return false;
        }
        if (string.IsNullOrEmpty(password))
        {
            Alert.Init(Localization.Get("password-error", true));
            return false;
        }
        return true;
    }
}
