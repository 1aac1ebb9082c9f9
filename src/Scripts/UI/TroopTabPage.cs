/*
 * Tabbed page with five tabs whose IDs map to enum names. Glyph, equipment, halo and pet tabs are
 * blocked with an alert while the player's level is below a configured limit. The formation button
 * appears only on the troop and glyph tabs. Its label names the formation marked used and adds a
 * note when the current hero, troops or glyphs no longer match it. Showing or hiding the formation
 * panel moves the button between that panel and the tab area. Notification listeners live only
 * while the page is enabled, and leaving the page releases cached resources and unloads unused
 * assets.
 */
using UnityEngine;
using System.Collections.Generic;

public class TroopTabPage : TabPageBase
{
    public enum TabID
    {
        TROOP = 0,
        GLYPHS = 1,
        EQUIPMENT = 2,
        HALO = 3,
        PET = 4,
    }

    ExploreTabWin exploreTab;

    public UIButton btnFormation;
    public FormationPan panFormation;
    public UILabel lbl_formation;
    public UILabel lbl_formation_name;
    /// <summary>
    /// Scratch list reused by IsTheFormation on each call.
    /// </summary>
    List<int> _tempIntList = new List<int>();

    protected override string GetTabById(int tabID)
    {
        // Converts a tab number to its enum name, so 2 becomes "EQUIPMENT".
        return ((TabID)tabID).ToString();
    }

    protected override int RefreshTabButtonVisibility()
    {
        return -1;
    }

    protected override void Awake()
    {
        base.Awake();
        // An `as` cast: if the equipment slot is not an ExploreTabWin, exploreTab is null, and the
        // caching on enable and the leave call on exit are skipped.
        exploreTab = tab_views[(int)TabID.EQUIPMENT] as ExploreTabWin;

        tab_group.BanParticleInSubview("HeroInfoTab");

        btnFormation.onClick.Clear();
        // Clearing first leaves OnClickFormation as the only click handler.
        btnFormation.onClick.Add(new EventDelegate(this.OnClickFormation));
    }

    protected override void OnEnter()
    {
        base.OnEnter();
    }

    protected override void OnLocalize()
    {
        base.OnLocalize();

        // The title and panel are relocalized only while the page is actually shown.
        if (gameObject.activeInHierarchy)
        {
            RefreshFormationTitle();

            if (panFormation.isShown)
                panFormation.OnLocalize();
        }
    }

    void OnEnable()
    {
        // Four of the five notifications share one handler that only redraws the formation title.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FORMATION_CHANGE_VISIBLE, OnNotifyFormationPanel);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.HERO_INFO_CHANGED, OnNotifyFormationChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_CHANGE, OnNotifyFormationChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_SELECT_CHANGED, OnNotifyFormationChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FORMATION_CHANGED, OnNotifyFormationChanged);

        // The listeners above are registered before this early return, so they are added even
        // without an explore tab.
        if (exploreTab == null)
            return;

        string resPath = "explore_big_icon.png";
        //添加缓存
        ResourceCacheManager.Instance.CacheResAsync(resPath, 3, exploreTab.big_icon);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FORMATION_CHANGE_VISIBLE, OnNotifyFormationPanel);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.HERO_INFO_CHANGED, OnNotifyFormationChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_CHANGE, OnNotifyFormationChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SELECT_CHANGED, OnNotifyFormationChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FORMATION_CHANGED, OnNotifyFormationChanged);
    }

    public void SetCurTab(TabID id)
    {
        // The tab switches only when it differs, but the formation button is updated either way.
        if (tab_group.CrtID != (int)id)
        {
            tab_group.SetDefaultValue((int)id);
            // Goes through OnClickTab, so the level gates and tab notifications apply here too.
            OnClickTab((int)id);
        }

        bool canFormation = (id == TabID.TROOP || id == TabID.GLYPHS);
        btnFormation.gameObject.SetActive(canFormation);
        if (canFormation)
            RefreshFormationTitle();
    }

    protected override void OnClickTab(int tabID)
    {
        // Each gate fires only when tabID is its own target, so at most one alert appears. A
        // level-5 player clicking GLYPHS with a limit of 10 sees an alert naming 10, and
        // base.OnClickTab is not reached.
        if (CheckLevel((int)Grid.GetGameConfig("glyphs_limit_level"), tabID, (int)TabID.GLYPHS)) {
            return;
        }
        if (CheckLevel((int)Grid.GetGameConfig("equipment_limit_level"), tabID, (int)TabID.EQUIPMENT)) {
            return;
        }
        if (CheckLevel((int)Grid.GetGameConfig("halo_limit_level"), tabID, (int)TabID.HALO)) {
            return;
        }
        if (CheckLevel((int)Grid.GetGameConfig("pet_limit_level"), tabID, (int)TabID.PET)) {
            return;
        }

        base.OnClickTab(tabID);

        bool canFormation = (tabID == (int)TabID.TROOP || tabID == (int)TabID.GLYPHS);
        btnFormation.gameObject.SetActive(canFormation);
        if (canFormation)
            RefreshFormationTitle();

        if (tabID == (int)TabID.GLYPHS)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_GLYPHS_TAB);
        }
        else if(tabID == (int)TabID.EQUIPMENT)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_EQUIPMENT_TAB);
        }
    }

    bool CheckLevel(int level, int tabID, int targetTab){
        // The check is strictly less than, so a player exactly at the limit passes.
        if (Singleton<PlayerData>.Instance.lv < level && tabID == targetTab) {
            Alert.Init(Localization.Format("feature-limit-level", level));
            return true;
        }
        return false;
    }

    protected override void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        MyPage.RootSwitchBack();

        if (exploreTab != null)
            exploreTab.OnLeavePage();

        // Releases cache entries through the same priority 3 used when caching on enable.
        ResourceCacheManager.Instance.ReleaseCachedLowerPriority(3);
        //释放当前不用的资源
        Resources.UnloadUnusedAssets();
    }

    #region formation

    void OnClickFormation() {
        // The button is hidden while it is reparented and shown again afterwards.
        btnFormation.gameObject.SetActive(false);
        if (panFormation.isShown) {
            SoundManager.PlaySFX("Sounds/sfx/cancel");
            panFormation.Hide();

            btnFormation.transform.parent = tab_group.transform.parent;
        }
        else {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            panFormation.Show();

            // While the panel is shown, the button is its child so that it moves with it. When the
            // panel hides, the button returns to the tab area's parent.
            btnFormation.transform.parent = panFormation.transform;
        }
        btnFormation.gameObject.SetActive(true);
    }

    void OnNotifyFormationPanel(Notification no) {
        // Slot 0 holds whether the panel is now shown. The button is reparented as in
        // OnClickFormation, but without toggling the panel or playing a sound.
        bool isShown = (bool)no.GetInfo(0);
        btnFormation.gameObject.SetActive(false);
        if (isShown) {
            btnFormation.transform.parent = panFormation.transform;
        }
        else {
            btnFormation.transform.parent = tab_group.transform.parent;
        }

        btnFormation.gameObject.SetActive(true);
    }

    void OnNotifyFormationChanged(Notification no) {
        RefreshFormationTitle();
    }

    void RefreshFormationTitle(){
        Formation used = null;
        int index = 0;
        // The first formation flagged as used wins, and its index supplies the default name.
        for (int i = 0; i < Singleton<PlayerData>.Instance.formation.Count; i++) {
            Formation formation = Singleton<PlayerData>.Instance.formation[i];
            if (formation.used) {
                used = formation;
                index = i;
                break;
            }
        }

        if (used == null) {
            lbl_formation.text = Localization.Get("btn-player-formation", true);
            lbl_formation_name.text = string.Empty;
        }
        else {
            lbl_formation.text = Localization.Get("btn-player-formation", true) + "\n";
            // An unnamed formation gets the plan text plus a 1-based number, so index 0 shows as
            // "... 1".
            string formationName = string.IsNullOrEmpty(used.name) ? string.Format("{0} {1}",Localization.Get("formation-plan-txt",true),index + 1) : used.name;

            if (IsTheFormation(used)) {
                lbl_formation_name.text = formationName;
            }
            else {
                // Appends the "changed" text when the current setup no longer matches the
                // formation.
                lbl_formation_name.text = string.Format("{0}({1})", formationName, Localization.Get("changed", true));
            }
        }
    }

    /// <summary>
    /// Returns true only if the formation is not empty, its hero equals the current hero, its glyph
    /// slot count and troop count equal the current ones, it contains every selected troop, and its
    /// positive glyph IDs match the current first glyph set as a multiset. For example, [3,3,0]
    /// against [3,0,3] leaves the scratch list empty and matches, while against [3,5,0] the 5 is
    /// not found and the check fails.
    /// </summary>
    bool IsTheFormation(Formation formation){
        if (formation.isEmpty)
            return false;

        if (formation.hero != Singleton<PlayerData>.Instance.currentHero)
            return false;

        // Compares slot counts including zero or negative entries, and only against the first
        // glyph set.
        if (formation.glyphs.Count != Singleton<PlayerData>.Instance.glyphsList[0].Count)
            return false;

        if (formation.troops.Count != Singleton<PlayerData>.Instance.troopSelected.Length)
            return false;

        foreach (int id in Singleton<PlayerData>.Instance.troopSelected) {
            if (!formation.troops.Contains(id)) {
                return false;
            }
        }

        _tempIntList.Clear();
        foreach (int id in formation.glyphs) {
            if (id <= 0)
                continue;

            _tempIntList.Add(id);
        }

        foreach(int id in Singleton<PlayerData>.Instance.glyphsList[0]){
            if (id <= 0)
                continue;

            int index = _tempIntList.IndexOf(id);
            if (index < 0) {
                return false;
            }
            else {
                // Each match is removed so that a repeated glyph must appear as many times on both
                // sides.
                _tempIntList.RemoveAt(index);
            }
        }

        if (_tempIntList.Count > 0) {
            return false;
        }

        return true;
    }
    #endregion
}
