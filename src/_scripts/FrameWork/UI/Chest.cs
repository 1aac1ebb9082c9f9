/*
 * Drives one chest slot in the lobby. SetChestInfo loads a ChestInfo and picks Locked or Unlocking
 * from whether an unlock start time is set. It computes the unlock duration in seconds from the
 * chest config, then shortens it by an active type-3 activity and by the guild chest skill. Each
 * frame, Update compares server time with the unlock start and switches to Open, shaking the
 * button, once the duration has passed. Clicks open an Open chest through the server or show the
 * chest window otherwise, and the cost helpers turn the remaining seconds into crystals or keys.
 */
using UnityEngine;
using System;
using System.Globalization;

public class Chest : MonoBehaviour
{
    public enum ChestState
    {
        None,
        Locked,
        Unlocking,
        Open
    }
    public ChestState chestState;
    public int index;
    public UILabel statusLab;
    public UIButton _button;
    /// <summary>
    /// Server-time start of unlocking; only read while chestState is Unlocking.
    /// </summary>
    private DateTime _unlockTime;
    public ChestConfig config;
    public int arena;

    /// <summary>
    /// Unlock duration in seconds after every reduction applied in SetChestInfo.
    /// </summary>
    private int needTime;

    private TweenRotation rotateTween;

    /// <summary>
    /// When false, ClickChest ignores every click.
    /// </summary>
    public bool canClick = true;

    // Use this for initialization
    void Start()
    {
        _button.onClick.Add(new EventDelegate(ClickChest));
    }

    /// <summary>
    /// Returns the slot to None, hides the button and stops shaking; config, index and the unlock
    /// start are left as they were.
    /// </summary>
    public void Reset()
    {
        chestState = ChestState.None;
        statusLab.text = string.Empty;
        _button.gameObject.SetActive(false);
        StopShake();
    }

    public void Unlock()
    {
        // Re-reads this slot's entry from the player's chest list by index, so index must be
        // inside that list.
        SetChestInfo(Singleton<PlayerData>.Instance.chestList[index]);
    }

    // Exchange price
    public int CrystalForOpen()
    {
        // While Locked, elapsed stays 0, so the price covers the whole duration.
        float elpased = 0;
        if (chestState == ChestState.Unlocking)
        {
            elpased = (float)(Singleton<ServerData>.Instance.Now - _unlockTime).TotalSeconds;

            if (elpased > needTime)
            {
                return 0;
            }
        }

        // One crystal per started 600 seconds remaining; e.g. needTime 3600 with 1000 elapsed
        // leaves 2600, and 2600/600 = 4.33 rounds up to 5.
        return Mathf.CeilToInt((needTime - elpased) / 600f);
    }

    public int KeyForOpen(float keyFactor)
    {
        float elpased = 0;
        if (chestState == ChestState.Unlocking)
        {
            elpased = (float)(Singleton<ServerData>.Instance.Now - _unlockTime).TotalSeconds;

            if (elpased > needTime)
            {
                return 0;
            }
        }

        // Remaining hours divided by keyFactor, rounded up; e.g. 5400 seconds left with keyFactor
        // 1 gives 1.5, which becomes 2 keys.
        return (int)Mathf.Ceil((needTime - elpased) / 3600f / keyFactor);
    }

    public string GetLeftTime()
    {
        string str = string.Empty;
        if (chestState == ChestState.Unlocking)
        {
            int elpased = (int)(Singleton<ServerData>.Instance.Now - _unlockTime).TotalSeconds;

            int left = needTime - elpased;
            TimeSpan span = new TimeSpan(0, 0, left);
            if (span.Hours > 0 || span.TotalDays >= 1)
            {
                // Days are folded into hours, so 90000 seconds left (1 day 1 hour) shows 25 hours
                // 0 minutes.
                str = Localization.Format("hour-minute", span.Hours + span.Days*24, span.Minutes);
            }
            else
            {
                // Under an hour the minute count gets one added, so 30 seconds left shows 1 minute
                // and 3599 seconds shows 60.
                str = Localization.Format("minutes", span.Minutes + 1);
            }
        }

        return str;
    }

    public DateTime GetUnlockingTime()
    {
        return _unlockTime + new TimeSpan(0, 0, needTime);
    }

    // Update is called once per frame
    void Update()
    {
        if (chestState == ChestState.Unlocking)
        {
            int elpased = (int)(Singleton<ServerData>.Instance.Now - _unlockTime).TotalSeconds;

            if (elpased >= needTime)
            {
                // Open is set once, and this branch no longer runs afterwards, so the label and
                // shake stay until Reset.
                chestState = ChestState.Open;
                Shake();
                statusLab.text = Localization.Get("open");
            }
            else
            {
                // StopShake does nothing when no tween exists, so calling it every frame while
                // unlocking is cheap.
                StopShake();
                statusLab.text = GetLeftTime();
            }
        }
    }

    void ClickChest()
    {
        if (!canClick)
        {
            return;
        }

        if (chestState == ChestState.Open)
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            WebSocketClient.instance.OpenChest(index, (bool s) =>
            {
                if (s)
                {
                    // On success the slot clears to None; on failure it stays Open and can be
                    // clicked again.
                    Reset();
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }
        else if (chestState == ChestState.Unlocking)
        {
            SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
            LobbyPage.instance.chest_win.Show(this);
        }
        else if (chestState == ChestState.Locked)
        {
            SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
            LobbyPage.instance.chest_win.Show(this);
        }
    }

    public void SetChestInfo(ChestInfo info)
    {
        gameObject.SetActive(true);
        Reset();

        // Vip chest.
        if (info == null)
        {
            // A null entry leaves the slot in state None; for slot index 4 without the chest_5 VIP
            // right, the lock sprite is set and the whole slot object is then deactivated.
            if (index == 4 && !Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.chest_5))
            {
                _button.normalSprite = "lock";
                _button.gameObject.SetActive(true);
                gameObject.SetActive(false);
            }

            return;
        }

        config = Grid.GetChestConfig(info.level);
        arena = info.arena;

        // A default DateTime means unlocking has not started.
        if (info.unlock != default(DateTime))
        {
            chestState = ChestState.Unlocking;
            _unlockTime = info.unlock;
        }
        else
        {
            chestState = ChestState.Locked;
            statusLab.text = string.Empty;
        }

        _button.normalSprite = "chest" + info.level;
        _button.gameObject.SetActive(true);
        // config.time is in hours; e.g. 3 hours gives 10800 seconds.
        needTime = (int)(config.time * 3600f);

        ActivityInfo act = Grid.GetActivityByType(3);
        if (act != null)
        {
            // value1 is parsed with the invariant culture as a fraction; e.g. 0.25 turns 10800
            // into 8100.
            float value = float.Parse(act.value1, CultureInfo.InvariantCulture);
            needTime = (int)(needTime * (1f - value));
        }

        float guildValue = GetGuildSkillValue();
        if (guildValue > 0)
        {
            // The guild reduction multiplies the already reduced value; a further 0.1 turns 8100
            // into 7290.
            needTime = (int)(needTime * (1f - guildValue));
        }
    }

    float GetGuildSkillValue()
    {
        // The guild skill only counts when guildId is above zero.
        if (Singleton<PlayerData>.Instance.guildId > 0)
        {
            return Singleton<GuildData>.Instance.GetSkillValue(GuildSkill.SkillID.OpenChest);
        }

        return 0;
    }

    /// <summary>
    /// Shows a chest on the result screen as Locked with its config name; unlock start, needTime
    /// and the reductions are not set here.
    /// </summary>
    public void SetChestInfoForResult(ChestInfo info)
    {
        config = Grid.GetChestConfig(info.level);

        chestState = ChestState.Locked;
        statusLab.text = Localization.Get(config.name);

        _button.normalSprite = "chest" + info.level;
        _button.gameObject.SetActive(true);
    }

    public void Shake()
    {
       // The tween is built once and later calls are ignored while it exists; it ping-pongs
       // between -5 and 5 degrees on Z over 0.2 seconds.
       if(rotateTween == null)
        {
            rotateTween = TweenRotation.Begin(_button.gameObject, 0.2f, Quaternion.Euler(Vector3.zero));
            rotateTween.from = new Vector3(0, 0, -5);
            rotateTween.to = new Vector3(0, 0, 5);
            rotateTween.style = UITweener.Style.PingPong;
        }
    }

    public void StopShake()
    {
        if (rotateTween != null)
        {
            // The tween component is removed at once and the rotation is reset so the chest is
            // left upright; clearing the reference lets Shake build a new tween.
            DestroyImmediate(rotateTween);
            _button.transform.localRotation = Quaternion.Euler(Vector3.zero);
            rotateTween = null;
        }
    }
}
