using UnityEngine;

/// <summary>
/// 引导 1101: 得到第二个英雄后, 引导打开英雄列表, 选中新英雄并出战
/// </summary>
public class TutorialSwitchHero : ITutorial
{
    public const int TUTORIALID = 1101;

    private enum Step
    {
        NOT_START = -1,
        GOTO_HERO,
        SELECT_HERO,
        CHOOSE_HERO,
        END,
    }

    private Step crtStep = Step.NOT_START;
    private float timer;
    private System.Action on_time_func;
    private TroopArrayTab troopPage;
    private bool changed;

    public int GetTutorialID()
    {
        return TUTORIALID;
    }

    public void Reset()
    {
        SetStep(Step.NOT_START);
    }

    public bool IsTriggered(int condition)
    {
        if ((condition & TutorialManager.CONDITION_NORMAL) == 0 || !WebSocketClient.instance.IsConnected)
        {
            return false;
        }
        return Singleton<PlayerData>.Instance.GetHeroCount() > 1;
    }

    public void Play()
    {
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, true);
        changed = false;
        crtStep = Step.NOT_START;
        SetStep(Step.GOTO_HERO);
    }

    public void Update()
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
            if (timer <= 0f && on_time_func != null)
            {
                System.Action func = on_time_func;
                on_time_func = null;
                func();
            }
        }
    }

    public void Skip()
    {
        SetStep(Step.END);
    }

    private void SetStep(Step s)
    {
        if (s == crtStep)
        {
            return;
        }
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        timer = 0f;
        on_time_func = null;
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.OPEN_HERO_LIST, OnNotifyNext);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SHOW_HERO_INFO, OnNotifyNext);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CHANGE_HERO, OnNotifyChangeHero);

        crtStep = s;
        switch (crtStep)
        {
            case Step.GOTO_HERO:
                ShowHint(LobbyPage.instance.hero_btn2.transform.position, "tutorial-switch-hero-1");
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.OPEN_HERO_LIST, OnNotifyNext);
                break;

            case Step.SELECT_HERO:
                // 等页面切换完
                AddTimer(0.7f, () =>
                {
                    troopPage = MyPage.root.currentPage.GetComponentInChildren<TroopArrayTab>();
                    TroopIcon target = null;
                    if (troopPage != null)
                    {
                        foreach (TroopIcon icon in troopPage.UnselectSet)
                        {
                            if (EnetityInfo.IsHero(icon.GetTroopID()) && Singleton<PlayerData>.Instance.HasHero(icon.GetTroopID()))
                            {
                                target = icon;
                                break;
                            }
                        }
                    }
                    if (target == null)
                    {
                        SetStep(Step.END);
                        return;
                    }
                    ShowHint(target.transform.position, "tutorial-switch-hero-2");
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SHOW_HERO_INFO, OnNotifyNext);
                });
                break;

            case Step.CHOOSE_HERO:
                AddTimer(0.7f, () =>
                {
                    ShowHint(troopPage.tab_hero.btn_select.transform.position, "tutorial-switch-hero-3");
                    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CHANGE_HERO, OnNotifyChangeHero);
                });
                break;

            case Step.END:
                troopPage = null;
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, changed);
                break;
        }
    }

    private void ShowHint(Vector3 worldPos, string textKey)
    {
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_TEXT, new Vector3(-216, -234, 0), UIWidget.Pivot.BottomLeft, Localization.Get(textKey));
        SoundManager.Speak(textKey);
        var p = GameCamera.instance.GetUIPosition(worldPos);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HINT, p);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_HAND, p);
    }

    private void AddTimer(float t, System.Action func)
    {
        timer = t;
        on_time_func = func;
    }

    private void OnNotifyNext(Notification no)
    {
        SetStep(crtStep + 1);
    }

    private void OnNotifyChangeHero(Notification no)
    {
        changed = true;
        SetStep(Step.END);
    }
}
