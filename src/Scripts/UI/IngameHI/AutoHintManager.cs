using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 敌方第一次派出某个兵种时, 自动弹出该兵种的说明, 几秒后收起
/// </summary>
public class AutoHintManager : MonoBehaviour
{
    static AutoHintManager _instance;

    public static AutoHintManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameObject("AutoHintManager").AddComponent<AutoHintManager>();
            }
            return _instance;
        }
    }

    const float HINT_SECONDS = 3f;

    bool enemyIsLeft;
    HashSet<int> hinted = new HashSet<int>();
    float hideTime;

    public void Initial(bool isLeft)
    {
        enemyIsLeft = isLeft;
        hinted.Clear();
        hideTime = 0f;
    }

    void Update()
    {
        if (!DFE.instance.gameRunning || IngamePage.Instance == null)
        {
            return;
        }
        if (hideTime > 0f && Time.time >= hideTime)
        {
            hideTime = 0f;
            IngamePage.Instance.HideTooltip();
        }
        List<Troop> enemies = enemyIsLeft ? DFE.instance.teamA : DFE.instance.teamB;
        foreach (Troop troop in enemies)
        {
            int id = troop.troopId;
            if (EnetityInfo.IsHero(id) || !hinted.Add(id))
            {
                continue;
            }
            IngamePage.Instance.ShowTooltip(id, new Vector3(enemyIsLeft ? -560f : 560f, 0f, 0f), true);
            hideTime = Time.time + HINT_SECONDS;
            break;
        }
    }
}
