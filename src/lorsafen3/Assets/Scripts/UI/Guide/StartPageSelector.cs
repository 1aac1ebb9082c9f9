/*
 * Hosts the login and server selectors on the start page. SetInfo shows this object, hides every
 * selector and initializes the third-party one in multi mode only. A successful login goes back to
 * the root as a logged-in info with the "StartPageSelector" entrance.
 */
using UnityEngine;

/// <summary>
/// 开始界面的选择服务器/登陆
/// </summary>
public class StartPageSelector : MonoBehaviour {
    public SelectorBase[] selectors;
    private SelectorBase curSelector;
    
    enum SelectorIndex
    {
        Default,
        DefaultThirdPart
    }

    public StartPageRoot root {
        private get;
        set;
    }

    /// <summary>
    /// True only when this object and at least one selector are active; the root uses it to size
    /// the single-player button.
    /// </summary>
    public bool active {
        get {
            if(!gameObject.activeSelf) return false;
            foreach (var selector in selectors) {
                if (selector.gameObject.activeSelf) return true;
            }
            return false;
        }
    }

    public void SetInfo(StartPageInfoIn info) {
        gameObject.SetActive(true);
        foreach (var selector in selectors) {
            selector.gameObject.SetActive(false);
        }
        // Always uses index 1, so selectors needs at least two entries.
        curSelector = selectors[(int)SelectorIndex.DefaultThirdPart];

        if (BraneVioConfig.Multi) {
            curSelector.Initial(info, OnLoginSuccess);
        }
        
    }

    void OnLoginSuccess(LoginInfoOut info) {
        var r = new StartPageInfoIn(true, PlayerData.nickname2, "StartPageSelector");
        r.isGuest = info.isGuest;
        root.SetInfo(r);
    }
}
