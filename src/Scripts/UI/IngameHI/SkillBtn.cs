using UnityEngine;

/// <summary>
/// 英雄主动技能按钮. ACTIVE 可释放; 释放后 COOLDOWN(时长 skill_cool_down), 冷却完有次数则回到 ACTIVE;
/// INACTIVE 没有次数/未解锁, SILENCE 被沉默, DISABLE 不可用(观战/回放)
/// </summary>
public class SkillBtn : MonoBehaviour
{
    public enum State
    {
        ACTIVE,
        COOLDOWN,
        INACTIVE,
        SILENCE,
        DISABLE,
    }

    public UISprite spr_skill;
    public UISprite spr_cd;
    public GameObject eff_active;

    private State _state = State.DISABLE;
    private float fireTime;

    public State state
    {
        get { return _state; }
        set
        {
            if (value == State.DISABLE)
            {
                fireTime = 0f;
            }
            bool activated = value == State.ACTIVE && _state != State.ACTIVE;
            _state = value;
            spr_skill.color = (value == State.ACTIVE || value == State.COOLDOWN) ? Color.white : Color.gray;
            eff_active.SetActive(value == State.ACTIVE);
            spr_cd.fillAmount = value == State.COOLDOWN ? 1f : 0f;
            if (activated)
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.SKILL_BTN_ACTIVE);
            }
        }
    }

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick += OnClickSkill;
    }

    public void SetSkillSprite(string icon)
    {
        spr_skill.spriteName = icon;
    }

    void Update()
    {
        if (_state != State.COOLDOWN)
        {
            return;
        }
        float cd = Grid.GetGameConfig("skill_cool_down");
        float left = fireTime + cd - DFE.instance.gametimeSinceStartup;
        if (left > 0f)
        {
            spr_cd.fillAmount = left / cd;
        }
        else
        {
            state = PlayerSyncData.self != null && PlayerSyncData.self.skillTimes > 0 ? State.ACTIVE : State.INACTIVE;
        }
    }

    void OnClickSkill(GameObject go)
    {
        if (_state != State.ACTIVE)
        {
            return;
        }
        SoundManager.PlaySFX("Sounds/sfx/decide");
        fireTime = DFE.instance.gametimeSinceStartup;
        state = State.COOLDOWN;
        if (RoomData.isOnlineGame)
        {
            RoomClient.instance.HeroSkill();
        }
        else
        {
            IngamePage.Instance.onRoomSkill(PlayerSyncData.self.playerUserId);
        }
    }
}
