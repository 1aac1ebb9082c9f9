/*
 * Popup offering three ways to strengthen the player. Each button plays a sound, leaves the
 * current room or game, switches to the lobby and then to the troop tab page on the hero, glyphs
 * or equipment tab. Tapping the cover closes the popup.
 */
using UnityEngine;

public class StrengthenWin : MonoBehaviour {
    public UIButton btn_hero;
    public UIButton btn_glyphs;
    public UIButton btn_explorer;
    public UIWidget cover;

    void Awake() {
        UIEventListener.Get(cover.gameObject).onClick += OnClickCover;
        btn_hero.onClick.Add(new EventDelegate(OnClickHero));
        btn_glyphs.onClick.Add(new EventDelegate(OnClickGlyphs));
        btn_explorer.onClick.Add(new EventDelegate(OnClickExplorer));
    }
    void OnClickHero() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Cleared before Leave; the lobby and tab page are then opened directly below.
        HUD.instance.needGotoLobby = false;
        Leave();
        MyPage.RootSwitchTo("LobbyPage");
        TroopTabPage page = MyPage.RootSwitchTo("TroopTabPage").GetComponent<TroopTabPage>();
        page.SetCurTab(TroopTabPage.TabID.TROOP);
        // The hero path also opens the current hero view on the first tab view and broadcasts the
        // hero list and troop list notifications.
        TroopArrayTab tab = page.tab_views[0].GetComponent<TroopArrayTab>();
        tab.OpenCurrentHeroView();
        NotificationCenter.Instance.Notify(NotificationID.OPEN_HERO_LIST);
        NotificationCenter.Instance.Notify(NotificationID.OPEN_TROOP_LIST);
    }

    void OnClickGlyphs() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        HUD.instance.needGotoLobby = false;
        Leave();
        MyPage.RootSwitchTo("LobbyPage");
        TroopTabPage page = MyPage.RootSwitchTo("TroopTabPage").GetComponent<TroopTabPage>();
        page.SetCurTab(TroopTabPage.TabID.GLYPHS);
    }

    void OnClickExplorer() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        HUD.instance.needGotoLobby = false;
        Leave();
        MyPage.RootSwitchTo("LobbyPage");
        TroopTabPage page = MyPage.RootSwitchTo("TroopTabPage").GetComponent<TroopTabPage>();
        page.SetCurTab(TroopTabPage.TabID.EQUIPMENT);
    }

    void OnClickCover(GameObject go) {
        gameObject.SetActive(false);
    }

    void Leave() {
        // Online games leave the room; offline ones end the local game.
        if (RoomData.isOnlineGame)
        {
            DFE.instance.RoomLeave(null);
        }
        else
        {
            DFE.instance.LeaveGame(true);
        }
    }
}
