using UnityEngine;

/// <summary>
/// 战斗中出兵按钮: 兵种图标, 花费(一回合收入不够时标红), 兵种技能冷却, 沉默; 按住看兵种说明
/// </summary>
public class IngameTroopBtn : MonoBehaviour
{
    public TroopIcon icon;
    public UILabel cost_txt;
    public UISprite spr_cd;
    public UISprite spr_silence;

    [HideInInspector]
    public bool hasSkill;

    private int troopID = -1;
    private int cost;
    private float cdTime;
    private float cdEnd;

    public int ID
    {
        get { return troopID; }
    }

    void Awake()
    {
        UIEventListener.Get(gameObject).onPress += OnPressBtn;
    }

    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_SKILL_ADJUST_CD, OnAdjustCD);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SKILL_ADJUST_CD, OnAdjustCD);
    }

    void Update()
    {
        spr_cd.fillAmount = cdEnd > Time.time ? (cdEnd - Time.time) / cdTime : 0f;
    }

    public void SetTroopID(int id)
    {
        troopID = id;
        hasSkill = false;
        cdEnd = 0f;
        spr_silence.gameObject.SetActive(false);
        gameObject.SetActive(id >= 0);
        if (id >= 0)
        {
            icon.SetTroopID(id, true);
        }
    }

    public void SetDetail(EnetityInfo info)
    {
        cost = info.cost;
        cost_txt.text = cost.ToString();
        hasSkill = info.GetTroopSkill() != null;
    }

    public void OnIncomeChanged(float income)
    {
        cost_txt.color = cost > income ? Color.red : Color.white;
    }

    public void SetSilence(bool isSilence)
    {
        spr_silence.gameObject.SetActive(isSilence && troopID >= 0);
    }

    void OnAdjustCD(Notification no)
    {
        PlayerSyncData self = PlayerSyncData.self;
        if (self == null || (int)no.GetInfo(0) != self.playerUserId || (int)no.GetInfo(1) != troopID)
        {
            return;
        }
        cdTime = (float)no.GetInfo(2);
        cdEnd = Time.time + cdTime;
    }

    void OnPressBtn(GameObject go, bool pressed)
    {
        if (pressed && troopID >= 0)
        {
            Vector3 pos = transform.localPosition + transform.parent.localPosition;
            IngamePage.Instance.ShowTooltip(troopID, pos + new Vector3(0f, 150f, 0f));
        }
    }
}
