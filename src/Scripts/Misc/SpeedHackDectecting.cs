/*
 * Reacts to a detection from the anti-cheat library's speed detector by setting a static flag,
 * disconnecting the web socket if it is connected, and showing a localized alert. Detection is
 * switched off when this component starts.
 */
using CodeStage.AntiCheat.Detectors;
using UnityEngine;

public class SpeedHackDectecting : MonoBehaviour
{
    static bool _isCheat = false;
    public static bool IsCheat { get { return _isCheat; } }

    void Start()
    {
        DectectEnable(false);
    }


    public static void DectectEnable(bool enable)
    {
        SpeedHackDetector.Instance.enabled = enable;
    }
    /// <summary>
    /// Raised when SpeedHackDetector detects cracker's attempt to modify Time.timeScale
    /// </summary>
    public void OnSpeedHackDetected()
    {
        Debug.LogError("On Finding Speed Hack!!!!!!!!");
        _isCheat = true;
        CatchCheater();
    }

    /// <summary>
    /// Both alert callbacks quit the application, so the player cannot continue from the alert.
    /// </summary>
    public static void CatchCheater()
    {
        if (WebSocketClient.instance.IsConnected)
        {
            WebSocketClient.instance.Disconnect(MyWebSocket.MyCloseStatusCode.ERROR_PLAYER_CHEAT);
        }
        Alert.Init(Localization.Get("speed-hack", true), () => {
            Application.Quit();
        }, () =>
        {
            Application.Quit();
        });
    }
}
