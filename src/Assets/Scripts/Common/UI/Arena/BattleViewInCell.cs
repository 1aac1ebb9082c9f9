/*
 * Handles the battle view inside an arena cell with two buttons. Each plays the click sound, posts
 * the match-type notification and asks the lobby to create a free game.
 */
using UnityEngine;

public class BattleViewInCell : MonoBehaviour
{
    public UIButton btn1v1;
    public UIButton btn2v2;

    void Awake()
    {
        btn1v1.onClick.Add(new EventDelegate(OnClick1V1));
        btn2v2.onClick.Add(new EventDelegate(OnClick2V2));
    }
    private void OnClick1V1()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.SELECT_MATCH_1V1);
        // The 1v1 button passes 2 here, while the 2v2 handler below passes 4.
        LobbyPage.instance.CreateFreeGame(2);
    }

    private void OnClick2V2()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.SELECT_MATCH_2V2);
        LobbyPage.instance.CreateFreeGame(4);
    }
}
