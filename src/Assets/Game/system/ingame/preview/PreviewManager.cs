/*
 * Singleton that runs a looping skill demonstration for one troop on the PreviewGameManager
 * sharing its GameObject. Play reads the troop's SkillPreviewData and configures the previewed
 * hero on the left at level 30, with the configured enemy hero and troops on the right. It then
 * starts a coroutine that fires the skill, waits, and resets the field, repeating until Stop. The
 * object hides itself in Start, and it is shown by Play and hidden again by Stop.
 */
using UnityEngine;
using System.Collections;

public class PreviewManager : MonoBehaviour
{
    static PreviewManager s_instance = null;
    public static PreviewManager Instance
    {
        get { return s_instance; }
    }

    PreviewGameManager gameMgr;

    private void Awake()
    {
        // Instance is assigned in Awake, before Start deactivates the object, so callers can reach
        // the manager while it is hidden.
        s_instance = this;
        gameMgr = GetComponent<PreviewGameManager>();
    }

    // Use this for initialization
    void Start ()
    {
        gameObject.SetActive(false);
    }
	
	public void Play(int troopID, int skillLv)
    {
        SkillPreviewData data = Singleton<SkillPreviewConfig>.Instance.GetData(troopID);
        // A troop with no preview data returns without opening the object or touching game state.
        if (null == data)
        {
            return;
        }

        // The object has to be active before StartCoroutine below, because Unity cannot start a
        // coroutine on an inactive GameObject.
        Open();

        // Setup params
        gameMgr.SetHero(true, troopID, 30, skillLv);
        gameMgr.SetHero(false, data.e_h_id, 1, 1);

        gameMgr.SetHeroPos(true, new Vector2(data.x, 0));
        gameMgr.SetHeroPos(false, new Vector2(data.e_h_x, 0));

        gameMgr.PushTroops(false, data.e_t_id, data.e_t_num);
        gameMgr.SetTroopPos(false, new Vector2(data.e_t_x, 0));

        gameMgr.SetViewPos(new Vector2(data.c_x, 0));
        gameMgr.SetCameraPPM(data.ppm);

        IngamePage.Instance.ClearUnused();
        // Start game
        gameMgr.PrepareGame();

        StartCoroutine(PreviewLoop(data));
    }

    IEnumerator PreviewLoop(SkillPreviewData data)
    {
        while(true)
        {
            // skill_wait_time
            yield return new WaitForSeconds(data.w_time);
            gameMgr.DoHeroSkill(true);

            // Waits for the gap between the two times, then resets the field. With w_time 2 and
            // r_time 5 it waits 3 seconds. Abs keeps the wait non-negative.
            yield return new WaitForSeconds(Mathf.Abs(data.r_time - data.w_time));
            gameMgr.KillTroops();
            // HealHero clamps 10000 to maxHp, so each hero returns to full health whenever maxHp
            // is at most 10000.
            gameMgr.HealHero(true, 10000);
            gameMgr.HealHero(false, 10000);
            gameMgr.ClearHeroState(false);
            gameMgr.RespawnTroops();
        }
    }

    public void Stop()
    {
        gameMgr.Clear();
        Close();
    }

    private void Open()
    {
        this.gameObject.SetActive(true);
    }

    private void Close()
    {
        this.gameObject.SetActive(false);
        StopAllCoroutines();
    }
}
