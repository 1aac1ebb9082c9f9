/*
 * Popup for entering a verification code sent by SMS or email. Callers reach it through the lazily
 * found static instance and a Request* method. That method sets the code type, stores the OK and
 * close callbacks, and either resumes a running countdown for the same account or asks CloudNet to
 * send a new code. Only a successful send opens the popup and starts the 120-second resend
 * countdown. The countdown coroutine runs on HUD.instance, and the shared time field links it to
 * the resend check and to ResetVerifyCodeRequest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class VerifyCodeWin : MonoBehaviour
{
    private static VerifyCodeWin _instance;

    #region Constant
    // 手机验证码发送类型
    public enum VerifyCodeType
    {
        Regist = 0,         // 注册
        Normal = 1,         // 一般验证
        TrustDevice = 2,    // 信任新设备
        Untrust = 3,
    }
    /// <summary>
    /// SMS type values passed to CloudNet.RequestSmsCode: Regist and Normal send the first,
    /// TrustDevice and Untrust send the second.
    /// </summary>
    public const int sms_normal_code = 3025;
    public const int sms_trust_device_code = 157830;

    public const string send_email_code = "send_email_code";
    public const string trust_device_code = "trust_device_code";

    #endregion

    #region UI
    public GameObject bg;
    public UILabel verify_code_lab;

    public UIInput smsCode_input;
    public UIButton requestSmsCode_btn;

    public UIButton ok_btn;
    public UIButton close_btn;
    #endregion


    #region Event handler
    private Action<string> onOK;
    private Action onClose;
    #endregion

    #region Sms time
    private Coroutine timer;
    /// <summary>
    /// Seconds left before another code may be requested; written by SmsTimer and read by
    /// RequestVerifyCode and ResetVerifyCodeRequest.
    /// </summary>
    private int time = 0;
    const int SMS_TIME_MAX = 120;
    #endregion

    #region Ignore double request sms
    /// <summary>
    /// Account of the last successful send; the resend button reuses it, and a running countdown
    /// for this same account suppresses a new send.
    /// </summary>
    private string lastCodeAccount = string.Empty;
    #endregion

    private VerifyCodeType _type;

    /// <summary>
    /// Lazily cached; stays null until FindObjectOfType finds a VerifyCodeWin.
    /// </summary>
    public static VerifyCodeWin instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<VerifyCodeWin>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        ok_btn.onClick.Add(new EventDelegate(OnClickOK));
        close_btn.onClick.Add(new EventDelegate(OnClickClose));
        requestSmsCode_btn.onClick.Add(new EventDelegate(OnClickRequest));
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Each time the popup is enabled, bg is placed at y -2000 and tweened up to y -25 over 0.2
    /// seconds.
    /// </summary>
    void OnEnable()
    {
        bg.transform.localPosition = new Vector3(0, -2000, 0);
        TweenPosition.Begin(bg, 0.2f, new Vector3(0, -25, 0));
    }

    /// <summary>
    /// Does not close the popup; the onOK callback decides what happens to the entered code.
    /// </summary>
    void OnClickOK()
    {
        string code = smsCode_input.value;

        if (!CheckSmsCode(code)) { return; };

        if (onOK != null)
        {
            onOK(code);
        }
    }

    void OnClickClose()
    {
        MyPage.RootPopDown(string.Empty);
        if (onClose != null)
        {
            onClose();
        }
    }

    /// <summary>
    /// Resends with the last account, type and callbacks.
    /// </summary>
    void OnClickRequest()
    {
        RequestVerifyCode(lastCodeAccount, _type, onOK, onClose);
    }

    #region Verify code request APIs.
    public void RequestRegist(string account, Action<string> okAction, Action closeAction)
    {
        RequestVerifyCode(account, VerifyCodeType.Regist, okAction, closeAction);
    }

    public void RequestNormal(string account, Action<string> okAction, Action closeAction)
    {
        RequestVerifyCode(account, VerifyCodeType.Normal, okAction, closeAction);
    }

    public void RequestTrustDevice(string account, Action<string> okAction, Action closeAction)
    {
        RequestVerifyCode(account, VerifyCodeType.TrustDevice, okAction, closeAction);
    }

    public void RequestUntrust(string account, Action<string> okAction, Action closeAction)
    {
        RequestVerifyCode(account, VerifyCodeType.Untrust, okAction, closeAction);
    }

    public void RequestVerifyCode(string account, VerifyCodeType vcType, Action<string> okAction, Action closeAction)
    {
        _type = vcType;

        int smsType = 0;
        string emailType = string.Empty;

        switch (vcType)
        {
            case VerifyCodeType.Regist:
            case VerifyCodeType.Normal:
                smsType = sms_normal_code;
                emailType = send_email_code;
                requestSmsCode_btn.gameObject.SetActive(true);
                break;
            case VerifyCodeType.TrustDevice:
                smsType = sms_trust_device_code;
                emailType = trust_device_code;
                requestSmsCode_btn.gameObject.SetActive(true);
                break;
            case VerifyCodeType.Untrust:
                smsType = sms_trust_device_code;
                emailType = trust_device_code;
                requestSmsCode_btn.gameObject.SetActive(false);
                break;
        }

        smsCode_input.value = string.Empty;
        onOK = okAction;
        onClose = closeAction;

        // Disabled at once; only the countdown ending or a failed send enables it again.
        requestSmsCode_btn.isEnabled = false;

        // If 40 seconds remain for the same account, no new code is sent: the countdown restarts
        // from 40 and the popup is opened if it is not already shown.
        if (time > 0 && lastCodeAccount == account)
        {

            if (timer != null)
            {
                HUD.instance.StopCoroutine(timer);
            }
            timer = HUD.instance.StartCoroutine(SmsTimer(time));

            if (!MyPage.HasPopup("VerifyCodeWin"))
            {
                MyPage.RootPopUp("VerifyCodeWin");
            }

            return;
        }

        // The account format picks the route: SMS when IsChinesePhone accepts it, otherwise email.
        if (MyUtils.IsChinesePhone(account))
        {
            CloudNet.RequestSmsCode(account, smsType,
                (_) =>
                {
                    if (!MyPage.HasPopup("VerifyCodeWin"))
                    {
                        MyPage.RootPopUp("VerifyCodeWin");
                    }
                    lastCodeAccount = account;

                    if (vcType == VerifyCodeType.Untrust)
                    {
                        verify_code_lab.text = Localization.Get("login-untrusty-device-phone");
                    }
                    else if (vcType == VerifyCodeType.Regist)
                    {
                        verify_code_lab.text = Localization.Format("sms-success-alert", account);
                    }
                    else
                    {
                        verify_code_lab.text = Localization.Format("sms-success-normal");
                    }

                    if (timer != null)
                    {
                        HUD.instance.StopCoroutine(timer);
                    }
                    // A fresh send restarts the countdown at the full 120 seconds, replacing any
                    // running one.
                    timer = HUD.instance.StartCoroutine(SmsTimer(SMS_TIME_MAX));
                },
                (error) =>
                {
                    // The error string is used as a localization key, the button is re-enabled,
                    // and onClose runs even if the popup was never opened.
                    Alert.Init(Localization.Get(error));
                    requestSmsCode_btn.isEnabled = true;
                    if (onClose != null)
                    {
                        onClose();
                    }
                });
        }
        else
        {
            // Language code sent with the email request: "cn" for Chinese builds, otherwise "en".
            string language = BuildSettings.instance.IsChinese ? "cn" : "en";
            CloudNet.RequestEmailCode(account, emailType, language,
                (_) =>
                {
                    if (!MyPage.HasPopup("VerifyCodeWin"))
                    {
                        MyPage.RootPopUp("VerifyCodeWin");
                    }
                    lastCodeAccount = account;

                    if (vcType == VerifyCodeType.Untrust)
                    {
                        verify_code_lab.text = Localization.Get("login-untrusty-device-email");
                    }
                    else if (vcType == VerifyCodeType.Regist)
                    {
                        verify_code_lab.text = Localization.Format("email-success-alert", account);
                    }
                    else
                    {
                        verify_code_lab.text = Localization.Format("email-success-normal");
                    }

                    if (timer != null)
                    {
                        HUD.instance.StopCoroutine(timer);
                    }
                    timer = HUD.instance.StartCoroutine(SmsTimer(SMS_TIME_MAX));
                },
                (error) =>
                {
                    Alert.Init(Localization.Get(error));
                    requestSmsCode_btn.isEnabled = true;
                    if (onClose != null)
                    {
                        onClose();
                    }
                });
        }
    }
    #endregion

    #region Coroutine for send message
    /// <summary>
    /// Copies t into the shared time field and counts it down once per second, showing the
    /// remaining seconds under the label text. At zero it clears timer, restores the plain label
    /// and enables the button.
    /// </summary>
    IEnumerator SmsTimer(int t)
    {
        time = t;
        UILabel label = requestSmsCode_btn.GetComponentInChildren<UILabel>(true);
        string strRequest = Localization.Get("request-verified-code");
        while (time > 0)
        {
            label.text = strRequest + "\n(" + time + ")";
            yield return new WaitForSeconds(1);
            time--;
        }
        timer = null;
        label.text = strRequest;
        requestSmsCode_btn.isEnabled = true;
    }
    #endregion

    /// <summary>
    /// Stops a running countdown and zeroes time so the next request sends a fresh code; when time
    /// is already 0 it does nothing.
    /// </summary>
    public void ResetVerifyCodeRequest()
    {
        if (time > 0)
        {
            if (timer != null)
            {
                HUD.instance.StopCoroutine(timer);
            }
            timer = null;
            time = 0;
            return;
        }
    }

    /// <summary>
    /// Only rejects a null or empty code, with an alert; any other content is accepted.
    /// </summary>
    private bool CheckSmsCode(string smsCode)
    {
        if (string.IsNullOrEmpty(smsCode))
        {
            Alert.Init(Localization.Get("verified-code-empty"));
            return false;
        }

        return true;
    }
}
