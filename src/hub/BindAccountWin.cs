/*
 * Drives one shared window for binding or changing a phone number or email, and for setting a
 * safety code, as a small step machine. Init or InitSafetyCode fixes the account type and enters
 * Step.Init. The OK button validates input and either requests a verification code directly
 * (safety code) or asks CloudNet whether the account exists. OnCheckSuccess then moves to Login,
 * or requests a registration code and moves to Register or Modify. The verification window calls
 * back OnVerifyCodeSuccess to finish the request, or OnVerifyCodeClose to go back one step;
 * callers learn the outcome through OnBind and OnCancel.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BindAccountWin : MonoBehaviour
{
    private static BindAccountWin _instance;

    /// <summary>
    /// Phone and Email bind or change that contact; the two SafetyCode types set a safety code that
    /// is verified through the stored phone or email.
    /// </summary>
    public enum AccountType
    {
        Phone = 0x0,
        Email,
        SafetyCodeEmail,
        SafetyCodePhone
    }

    /// <summary>
    /// Login is reached when the entered account already exists, Register or Modify when it does
    /// not, and SafetyCode once a safety-code verification has been requested.
    /// </summary>
    private enum Step
    {
        Init,
        Login,
        Modify,
        Register,
        SafetyCode
    }

    public AccountType accountType;

    public UILabel title_lab;
    public UILabel account_lab;
    public UILabel password_lab;

    public UIInput account_txt;
    public UIInput password_txt;

    public Transform accountObj;
    public Transform passwordObj;

    public GameObject btn;
    public GameObject btn_close;

    public Action OnBind;
    public Action OnCancel;

    public UILabel ok_txt;

    private string account;
    private string password;
    private string prefix;

    /// <summary>
    /// Passed unchanged to ModifyEmail and BindPhone; Init clears it, InitSafetyCode does not.
    /// </summary>
    public string firstCode = string.Empty;

    /// <summary>
    /// Holds the step before the last assignment, so closing the verification window can go back
    /// exactly one step.
    /// </summary>
    private Step preStep;
    private Step _currentStep;
    private Step currentStep {
        get { return _currentStep; }
        set
        {
            // Recording preStep before overwriting keeps a one-level history; assigning preStep
            // back through this setter makes the current step the new preStep.
            preStep = _currentStep;
            _currentStep = value;

            // Label and placeholder are reset on every step change because the SafetyCode step
            // repurposes the password row.
            this.password_lab.text = Localization.Get("password");
            instance.password_txt.defaultText = string.Empty;
            // Only Init and SafetyCode rearrange the layout; Login, Register and Modify keep what
            // is already shown.
            switch (_currentStep)
            {
                case Step.Init:
                    // Reads accountType, so callers must set it before assigning currentStep.
                    title_lab.text = Localization.Get(accountType == AccountType.Email ? "bind-email" : "bind-phone");
                    account_lab.gameObject.SetActive(true);
                    accountObj.gameObject.SetActive(true);

                    bool pwdActive = false;
                    // A password is asked for only when the account has neither a phone nor an
                    // email yet; the safety-code types never show it.
                    if (string.IsNullOrEmpty(Singleton<AccountData>.Instance.phone) && string.IsNullOrEmpty(Singleton<AccountData>.Instance.email))
                    {
                        pwdActive = true;
                    }

                    if (accountType == AccountType.SafetyCodeEmail || accountType == AccountType.SafetyCodePhone) {
                        this.title_lab.text = Localization.Get("safety-code");
                        pwdActive = false;
                    } else if (accountType == AccountType.Email) {
                        // For the Email type, an account that already has an email gets a change
                        // title instead of a bind title.
                        this.title_lab.text = Localization.Get(string.IsNullOrEmpty(Singleton<AccountData>.Instance.email) ? "bind-email" : "modify-email");
                    }

                    passwordObj.gameObject.SetActive(pwdActive);
                    account_txt.value = string.Empty;
                    password_txt.value = string.Empty;
                    ok_txt.text = Localization.Get("btn-ok");
                    this.password_txt.GetComponent<Collider>().enabled = true;
                    this.password_txt.label.color = Color.white;
                    this.account_txt.GetComponent<Collider>().enabled = true;
                    this.account_txt.label.color = Color.white;
                    break;
                case Step.SafetyCode:
                    this.title_lab.text = Localization.Get("safety-code");
                    this.password_lab.text = accountType == AccountType.SafetyCodePhone ? Localization.Get("phone") : Localization.Get("email");
                    ok_txt.text = Localization.Get("btn-ok");
                    // In this step the password row shows the masked stored contact instead of a
                    // password and cannot be edited, while the account field, which holds the
                    // typed safety code, is greyed and locked.
                    passwordObj.gameObject.SetActive(true);
                    this.password_txt.value = accountType == AccountType.SafetyCodePhone ? MyUtils.HidePhoneString(Singleton<AccountData>.Instance.phone) : MyUtils.HideEmailString(Singleton<AccountData>.Instance.email);
                    this.password_txt.GetComponent<Collider>().enabled = false;
                    this.account_txt.GetComponent<Collider>().enabled = false;
                    this.account_txt.label.color = Color.gray;
                    instance.password_txt.defaultText = Localization.Get("safety-code-empty");
                    break;
            }
        }
    }

    static BindAccountWin instance
    {
        get
        {
            // Looked up under the HUD once and then cached; HUD.instance must exist on first
            // access.
            if (_instance == null) {
                _instance = HUD.instance.FindObject<BindAccountWin>();
            }

            return _instance;
        }
    }

    /// <summary>
    /// Sets up bind mode. accountType is assigned first because the currentStep setter reads it;
    /// labels, placeholders and keyboard then follow the type.
    /// </summary>
    public static BindAccountWin Init(AccountType type)
    {
        instance.accountType = type;
        instance.gameObject.SetActive(true);
        instance.currentStep = Step.Init;
        instance.prefix = (type == AccountType.Email ? "email" : "phone");

        // Changing an existing email labels the field as a new email.
        if (type == AccountType.Email && !string.IsNullOrEmpty(Singleton<AccountData>.Instance.email)) {
            instance.account_lab.text = Localization.Get("email-new");
        } else {
            instance.account_lab.text = Localization.Get(instance.prefix);
        }
        
        // The placeholder key is built from the prefix, e.g. "bind-phone-tip" for Phone.
        instance.account_txt.defaultText = Localization.Get("bind-" + instance.prefix + "-tip");

        instance.account_txt.inputType = UIInput.InputType.Standard;
        instance.password_txt.inputType = UIInput.InputType.Password;

        // Only Phone gets a phone pad; every other type gets the email keyboard.
        if (type == AccountType.Phone)
        {
            instance.account_txt.keyboardType = UIInput.KeyboardType.PhonePad;
        }
        else
        {
            instance.account_txt.keyboardType = UIInput.KeyboardType.EmailAddress;
        }
        instance.transform.localPosition = Vector3.zero;
        instance.firstCode = string.Empty;
        return instance;
    }

    /// <summary>
    /// Sets up safety-code mode: the account field becomes a masked input for the code, and the
    /// password field becomes a plain one, later used to show the masked contact.
    /// </summary>
    public static BindAccountWin InitSafetyCode(AccountType type)
    {
        instance.gameObject.SetActive(true);
        instance.accountType = type;
        instance.currentStep = Step.Init;
        instance.password_txt.value = string.Empty;
        instance.account_txt.keyboardType = UIInput.KeyboardType.Default;
        instance.account_lab.text = Localization.Get("set-safety-code");
        instance.account_txt.defaultText = Localization.Get("safety-code-empty");
        instance.account_txt.inputType = UIInput.InputType.Password;
        instance.password_txt.inputType = UIInput.InputType.Standard;
        instance.transform.localPosition = Vector3.zero;
        return instance;
    }

    void Awake()
    {
        // OK and close share OnClick, which tells them apart by the clicked object.
        UIEventListener.Get(btn).onClick += OnClick;
        UIEventListener.Get(btn_close).onClick += OnClick;

        WebSocketClient.instance.onBindAccount += OnBindAccount;
        WebSocketClient.instance.onLoadAccount += OnLoadAccount;
    }

    void OnBindAccount()
    {
        // The caller is notified before the window hides.
        if (OnBind != null)
        {
            OnBind();
        }
        instance.gameObject.SetActive(false);
    }

    void OnLoadAccount()
    {
        // Asks for confirmation: OK hides the window and leaves the lobby, cancel only hides it.
        Alert.Init(Localization.Get("confirm-load-account"), () =>
        {
            instance.gameObject.SetActive(false);
            HUD.instance.LeaveLobby();
        }, () =>
        {
            instance.gameObject.SetActive(false);
        });
    }

    void OnClick(GameObject go)
    {

        // Both fields are read on every click, so the branches below always use the latest input.
        account = account_txt.value;
        password = password_txt.value;

        if (go == btn)
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");

            // Only Init and Login react to OK; in Register, Modify and SafetyCode the flow
            // continues from the verification window's callback.
            switch (_currentStep)
            {
                case Step.Init:

                    switch (accountType) {
                        case AccountType.SafetyCodeEmail:
                        case AccountType.SafetyCodePhone:
                            // Safety-code types send the code to the stored phone or email, not to
                            // anything typed. The step then becomes SafetyCode, so closing the
                            // verification window returns to Init.
                            account = accountType == AccountType.SafetyCodePhone ? Singleton<AccountData>.Instance.phone : Singleton<AccountData>.Instance.email;
                            HUD.instance.verifyCodeWin.RequestNormal(account, OnVerifyCodeSuccess, OnVerifyCodeClose);
                            currentStep = Step.SafetyCode;
                            break;
                        default:
                            if (string.IsNullOrEmpty(account))
                            {
                                if (accountType == AccountType.Email)
                                {
                                    Alert.Init(Localization.Get("email-error"));
                                }
                                else
                                {
                                    Alert.Init(Localization.Get("phone-error"));
                                }
                                return;
                            }
                            else
                            {
                                // The password is required only when its row is visible, which the
                                // Init step decides.
                                if (passwordObj.gameObject.activeSelf && string.IsNullOrEmpty(password))
                                {
                                    Alert.Init(Localization.Get("password-error"));
                                    return;
                                }
                            }
                            DoCheck();
                            break;
                    }
                    break;

                case Step.Login:
                    if (string.IsNullOrEmpty(password))
                    {
                        Alert.Init(Localization.Get("password-error"));
                        return;
                    }
                    // Success continues in OnLoginSuccess; a failure shows the returned error
                    // string as a localization key.
                    CloudNet.Login(account, password, OnLoginSuccess, (error) => { Alert.Init(Localization.Get(error)); });
                    break;
            }
        }

        if (go == btn_close)
        {
            SoundManager.PlaySFX("Sounds/sfx/cancel");

            // The window is hidden before OnCancel runs.
            instance.gameObject.SetActive(false);
            if (OnCancel != null)
            {
                OnCancel();
            }
        }
    }

    /// <summary>
    /// Called by the verification window with the entered code; what it does depends on the step
    /// set by OnClick or OnCheckSuccess.
    /// </summary>
    void OnVerifyCodeSuccess(string verifyCode)
    {
        switch (_currentStep)
        {
            case Step.Register:
                // Registration uses the password read at the last OK click.
                if (string.IsNullOrEmpty(password))
                {
                    Alert.Init(Localization.Get("password-error"));
                    return;
                }
                if (accountType == AccountType.Email)
                {
                    CloudNet.RegisterByEmail(account, password, verifyCode, OnLoginSuccess, (error) => { Alert.Init(Localization.Get(error)); });
                }
                else
                {
                    CloudNet.RegisterByPhone(account, password, verifyCode, OnLoginSuccess, (error) => { Alert.Init(Localization.Get(error)); });
                }
                break;

            case Step.Modify:
                // Modify follows the Init rule: the password is required only if its row is shown.
                if (passwordObj.gameObject.activeSelf && string.IsNullOrEmpty(password))
                {
                    Alert.Init(Localization.Get("password-error"));
                    return;
                }
                if (accountType == AccountType.Email)
                {
                    // On success the verification window is closed, the caller notified, this
                    // window hidden and the pending verification request reset; on failure nothing
                    // changes here.
                    WebSocketClient.instance.ModifyEmail(account, password, verifyCode, firstCode, (bool s) =>
                    {
                        if (s)
                        {
                            MyPage.RootPopDown("VerifyCodeWin");
                            if (OnBind != null)
                            {
                                OnBind();
                            }
                            instance.gameObject.SetActive(false);
                            HUD.instance.verifyCodeWin.ResetVerifyCodeRequest();
                        }
                        return false;
                    }
                        );
                }
                else
                {
                    // Every account type other than Email goes through BindPhone.
                    WebSocketClient.instance.BindPhone(account, password, verifyCode, firstCode, (bool s) =>
                    {
                        if (s)
                        {
                            MyPage.RootPopDown("VerifyCodeWin");
                            if (OnBind != null)
                            {
                                OnBind();
                            }
                            instance.gameObject.SetActive(false);
                            HUD.instance.verifyCodeWin.ResetVerifyCodeRequest();
                        }
                        return false;
                    }
                        );
                }
                break;

            case Step.SafetyCode:
                // The safety code was typed into the account field, which InitSafetyCode made a
                // masked input.
                password = account_txt.value;

                // The upper limit comes from game config and defaults to 8; with that default, a
                // 9-character code is rejected before any request is sent.
                int safety_code_len = Grid.GetGameConfig("safety_code_len", 8);
                if (password.Length > safety_code_len) {
                    Alert.Init(Localization.Get("safety-code-length-limit"));
                    return;
                }

                WebSocketClient.instance.OpenSafetyCode(password, verifyCode, (bool b) =>
                {
                    if (b)
                    {
                        MyPage.RootPopDown("VerifyCodeWin");
                        if (OnBind != null)
                        {
                            OnBind();
                        }
                        instance.gameObject.SetActive(false);
                        HUD.instance.verifyCodeWin.ResetVerifyCodeRequest();
                        return true;
                    }
                    return false;
                });
                break;
        }
    }

    void OnVerifyCodeClose()
    {
        // Restores the step that was current before the verification request, e.g. Register back
        // to Init; the setter redraws the layout for it.
        currentStep = preStep;
    }

    void OnSuccess(string data)
    {
        // An optional trust_device value from the JSON response is stored in AccountData before
        // success is reported and the window hides.
        IDictionary<string, object> response = JsonConvert.DeserializeObject<IDictionary<string, object>>(data);
        if (response.ContainsKey("trust_device"))
        {
            AccountData.UserTrust = Convert.ToString(response["trust_device"]);
        }

        if (OnBind != null)
        {
            OnBind();
        }
        instance.gameObject.SetActive(false);
        HUD.instance.verifyCodeWin.ResetVerifyCodeRequest();

    }

    void OnError(string error)
    {
        // Shows the localized error, hides the window and reports cancellation to the caller.
        Alert.Init(Localization.Get(error));
        instance.gameObject.SetActive(false);

        if (OnCancel != null)
        {
            OnCancel();
        }
    }

    /// <summary>
    /// Validates the typed account and asks the cloud service whether it is already registered;
    /// OnCheckSuccess handles the answer.
    /// </summary>
    void DoCheck()
    {
        switch (accountType)
        {
            case AccountType.Email:
                if (string.IsNullOrEmpty(account) || !MyUtils.IsEmail(account))
                {
                    Alert.Init(Localization.Get("email-error"));
                    return;
                }
                // The address already on the account is rejected locally.
                if (account.Equals(Singleton<AccountData>.Instance.email))
                {
                    Alert.Init(Localization.Get("email-bound"));
                    return;
                }
                CloudNet.CheckEmail(account, OnCheckSuccess, (error) => { Alert.Init(Localization.Get(error)); });
                break;
            // Every type other than Email is checked as a phone number.
            default:
                if (string.IsNullOrEmpty(account) || !MyUtils.IsChinesePhone(account))
                {
                    Alert.Init(Localization.Get("phone-error"));
                    return;
                }
                if (account.Equals(Singleton<AccountData>.Instance.phone))
                {
                    Alert.Init(Localization.Get("phone-bound"));
                    return;
                }
                CloudNet.CheckPhone(account, OnCheckSuccess, (error) => { Alert.Init(Localization.Get(error)); });
                break;
        }
    }

    void OnCheckSuccess(string response)
    {
        // "login" means the account exists and "register" means it does not; any other answer is
        // ignored.
        if (response == "login")
        {
            if (AccountData.IsBinded)
            {
                Alert.Init(Localization.Get(prefix + "-bound"));
            }
            else if (WebSocketClient.instance.IsConnected && currentStep == Step.Init)
            {
                Alert.Init(Localization.Get(prefix + "-bound"));
            }
            else
            {
                currentStep = Step.Login;
            }
        }
        else if (response == "register")
        {
            // The code is requested before the step changes, so preStep becomes the current step
            // and closing the verification window returns to it.
            HUD.instance.verifyCodeWin.RequestRegist(account, OnVerifyCodeSuccess, OnVerifyCodeClose);

            // Existing account users change their contact (Modify); others register a new account
            // (Register).
            if (AccountData.IsAccountUser)
            {
                currentStep = Step.Modify;
            }
            else
            {
                currentStep = Step.Register;
            }
        }
    }

    void OnLoginSuccess(string response)
    {
        // Closes the verification window and stores id and session from the JSON response when
        // they are present.
        MyPage.RootPopDown("VerifyCodeWin");
        IDictionary<string, object> r = JsonConvert.DeserializeObject<IDictionary<string, object>>(response);
        if (r.ContainsKey("id"))
        {
            AccountData.Account = Convert.ToString(r["id"]);
        }
        if (r.ContainsKey("session"))
        {
            AccountData.Session = Convert.ToString(r["session"]);
        }
        // Uses the AccountData values, which keep their earlier contents if the response lacked id
        // or session; on success the verification request is reset.
        WebSocketClient.instance.BindAccount(AccountData.Account, AccountData.Session, (bool s) =>
        {
            if (s)
            {
                HUD.instance.verifyCodeWin.ResetVerifyCodeRequest();
            }
            return false;
        });
    }
}
