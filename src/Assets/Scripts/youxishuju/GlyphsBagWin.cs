/*
 * Lists glyphs by troop and level in one of three modes set by the static state: Bag and Load show
 * owned glyphs with unloaded copies, and Compose shows every composable glyph with its cost.
 * OnEnable clears the level filter, then rebuilds the troop tabs before the glyph cells, because
 * RefreshTroopScrollView picks the troop selection the cell list filters on. CheckLimitSprite runs
 * after both, since they collect the levels the level tabs may show. Level tabs set level_limit
 * and redraw both lists, keeping the chosen troop where possible. Sell and compose notifications
 * refresh the dust counter, and a select notification closes the window.
 */
using UnityEngine;
using System.Linq;

public class GlyphsBagWin : MonoBehaviour
{
    public enum BagState
    {
        Bag,
        Load,
        Compose,
    }
    public UIButton exit_btn;
    public UIGrid grid;
    public UIScrollView scroll;
    public GlyphsCell glyphsCell;
    public UIGrid gridTroop;
    public UIScrollView scrollTroop;
    public GlyphsTroopCell glyphsTroopCell;
    public UILabel dust_txt;
    public UISprite[] level_btns;

    /// <summary>
    /// Static, so the mode lasts across openings and every instance reads the same value.
    /// </summary>
    public static BagState state = BagState.Bag;

    /// <summary>
    /// level_max caps shown levels at the player's glyph limit. level_limit is the level filter: 0
    /// or below means none, and 1 or more matches the level tab at index level_limit - 1.
    /// </summary>
    int level_max;
    int level_limit;
    /// <summary>
    /// Holds the levels found in the data before the level filter is applied, so tabs for other
    /// levels stay visible while one is selected.
    /// </summary>
    System.Collections.Generic.HashSet<int> _enabled_lv = new System.Collections.Generic.HashSet<int>();
    ListContainer<GlyphsCell> cell_container;
    ListContainer<GlyphsTroopCell> troop_cell_container;
    System.Collections.Generic.List<int> troopList = new System.Collections.Generic.List<int>();
    /// <summary>
    /// The position of the first level tab and the gap to the second are captured in Awake and used
    /// to pack the visible tabs, so level_btns needs at least two entries.
    /// </summary>
    float _lv_tab_start_x;
    float _lv_tab_start_y;
    float _lv_tab_offset_x;

    void Awake()
    {
        exit_btn.onClick.Add(new EventDelegate(OnClickExit));
        cell_container = new ListContainer<GlyphsCell>(glyphsCell);
        troop_cell_container = new ListContainer<GlyphsTroopCell>(glyphsTroopCell);

        _lv_tab_start_x = level_btns[0].transform.localPosition.x;
        _lv_tab_start_y = level_btns[0].transform.localPosition.y;
        _lv_tab_offset_x = level_btns[1].transform.localPosition.x - level_btns[0].transform.localPosition.x;
        for (int i = 0; i < level_btns.Length; i++)
        {
            UIEventListener.Get(level_btns[i].gameObject).onClick += OnClickLimit;
        }
    }

    void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        gameObject.SetActive(false);
    }

    public void OnEnable()
    {
        level_max = PlayerData.Instance.glyphsLimit;
        NotificationCenter.Instance.AddListener(NotificationID.GLYPHS_SELECT, OnSelectGlyphs);
        NotificationCenter.Instance.AddListener(NotificationID.GLYPHS_SELL, OnSell);
        NotificationCenter.Instance.AddListener(NotificationID.GLYPHS_COMPOSE, OnCompose);
        SetLimitLevel(null);
        RefreshTroopScrollView();
        RefreshScrollview();
        CheckLimitSprite();
        dust_txt.text = PlayerData.Instance.glyphsDust.ToString();
    }

    void OnDisable()
    {
        NotificationCenter.Instance.RemoveListener(NotificationID.GLYPHS_SELECT, OnSelectGlyphs);
        NotificationCenter.Instance.RemoveListener(NotificationID.GLYPHS_SELL, OnSell);
        NotificationCenter.Instance.RemoveListener(NotificationID.GLYPHS_COMPOSE, OnCompose);
    }

    void OnSelectGlyphs(Notification no)
    {
        gameObject.SetActive(false);
    }

    void OnSell(Notification no)
    {
        RefreshScrollview();
        // If selling emptied the list under the current filter, the filter is dropped (-1 counts
        // as none) and the troop list, cells and tabs are rebuilt.
        if (cell_container.UsingCount == 0)
        {
            level_limit = -1;
            RefreshTroopScrollView();
            RefreshScrollview();
            CheckLimitSprite();
        }

        dust_txt.text = PlayerData.Instance.glyphsDust.ToString();
    }

    void OnCompose(Notification no)
    {
        dust_txt.text = PlayerData.Instance.glyphsDust.ToString();
    }

    public void SelectTroop()
    {
        RefreshScrollview();
    }

    void RefreshTroopScrollView(bool keepCategory = false)
    {
        troopList.Clear();
        _enabled_lv.Clear();
        
        troop_cell_container.Reset();
        // Compose mode walks every glyph config and keeps troops that have a composable glyph at
        // the filtered level, skipping hidden troops the player does not own. Other modes walk the
        // bag and keep troops that have unloaded copies at or below level_max.
        if (state == BagState.Compose)
        {
            foreach (var item in Grid.GetAllGlyphs())
            {
                if (!_enabled_lv.Contains(item.lv))
                    _enabled_lv.Add(item.lv);

                if (level_limit > 0 && item.lv != level_limit)
                    continue;

                if (item.compose == 0) continue;
                int troopId = item.troop;
                if (!troopList.Contains(troopId))
                {
                    var troop = Grid.GetEnetityInfoByID(troopId);
                    if(troop != null && troop.hidden && !PlayerData.Instance.HasTroop(troopId))
                    { 
                        continue;
                    }
                    troopList.Add(item.troop);
                }
            }
        }
        else
        {
            foreach (var item in PlayerData.Instance.glyphsBag)
            {
                // Bag keys are glyph ids stored as strings and are parsed back to int for lookups.
                int count = PlayerData.Instance.UnloadedGlyphsCount(int.Parse(item.Key));
                if (count > 0)
                {
                    GlyphsConfigExpand conf = Grid.GetGlyphsConfig(int.Parse(item.Key));
                    if (conf.lv > level_max)
                    {
                        continue;
                    }

                    if (!_enabled_lv.Contains(conf.lv))
                        _enabled_lv.Add(conf.lv);

                    if (level_limit > 0 && conf.lv != level_limit)
                        continue;

                    if (!troopList.Contains(conf.troop))
                        troopList.Add(conf.troop);
                }
            }
        }

        Grid.SortTroopList(troopList);

        GlyphsTroopCell firstCell = null;
        // Outside Compose, a leading tab with troop id -1 is added; RefreshScrollview treats -1 as
        // no troop filter.
        if (state != BagState.Compose)
        {
            firstCell = troop_cell_container.GetObject();
            firstCell.bag_win = this;
            troop_cell_container.MoveNext();
            firstCell.Initial(-1);
        }

        // Selection defaults to the leading tab, or in Compose to the first troop tab. With
        // keepCategory, the troop selected before the rebuild stays selected if it is still listed
        // and, in Bag or Load, the bag holds one of its glyphs at the current level filter.
        int selTroopId = GlyphsTroopCell.selectCell != null ? GlyphsTroopCell.selectCell.troopId : -1;
        GlyphsTroopCell selCell = firstCell;
        for (int i = 0; i < troopList.Count; i++)
        {
            GlyphsTroopCell cell = troop_cell_container.GetObject();
            cell.bag_win = this;
            troop_cell_container.MoveNext();
            cell.Initial(troopList[i]);
            if (selCell == null)
            {
                selCell = cell;
            }
            if (keepCategory && selTroopId == cell.troopId)
            {
                if (state == BagState.Bag || state == BagState.Load)
                {
                    var list = Grid.GetAllGlyphs();
                    for (int j = 0; j < list.Count; j++)
                    {
                        GlyphsConfigExpand conf = list[j];
                        if (conf.troop == cell.troopId)
                        {
                            if (level_limit > 0 && level_limit != conf.lv) {
                                continue;
                            }
                            if (PlayerData.Instance.glyphsBag.ContainsKey(conf.id.ToString()))
                            {
                                selCell = cell;
                            }
                        }
                    }
                }
                else
                {
                    selCell = cell;
                }
            }
        }

        troop_cell_container.UnifyRest(null);
        gridTroop.Reposition();
        scrollTroop.ResetPosition();
        // The scroll view object is switched off and on after its position reset, so its disable
        // and enable handling runs again.
        scrollTroop.gameObject.SetActive(false);
        scrollTroop.gameObject.SetActive(true);

        GlyphsTroopCell.SetSelectCell(selCell);
    }

    void RefreshScrollview()
    {
            cell_container.Reset();
            System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>> itemList = null;
            if (state == BagState.Compose)
            {
                itemList = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>>();
                // Each composable glyph costs factor raised to its level: with a factor of 3, a
                // level 2 glyph costs 9.
                int factor = (int)Grid.GetGameConfig("glyphs_compose_factor");
                foreach (var item in Grid.GetAllGlyphs())
                {
                    if (item.lv > level_max)
                    {
                        continue;
                    }

                    if (level_limit > 0 && item.lv != level_limit)
                        continue;

                    if (item.compose != 0)
                    {
                        int cost = (int)Mathf.Pow(factor, item.lv);
                        itemList.Add(new System.Collections.Generic.KeyValuePair<string, int>(item.id.ToString(), cost));
                    }
                }
            }
            else
            {
                itemList = PlayerData.Instance.glyphsBag.ToList();
                //Clear item which lv is not same as level_limit
                for (int i = itemList.Count - 1; i >= 0; i--)
                {
                    System.Collections.Generic.KeyValuePair<string, int> pair = itemList[i];
                    GlyphsConfigExpand conf = Grid.GetGlyphsConfig(int.Parse(pair.Key));
                    // && binds tighter than ||, so an entry is dropped when it fails the level
                    // filter or exceeds level_max, and also when its config is missing.
                    if (conf == null || (level_limit > 0 && conf.lv != level_limit || conf.lv > level_max))
                        itemList.RemoveAt(i);
                }
                // Sorts by troop id, then by level, both ascending.
                itemList.Sort((System.Collections.Generic.KeyValuePair<string, int> l, System.Collections.Generic.KeyValuePair<string, int> r) => {
                    GlyphsConfigExpand l_conf = Grid.GetGlyphsConfig(int.Parse(l.Key));
                    GlyphsConfigExpand r_conf = Grid.GetGlyphsConfig(int.Parse(r.Key));
                    if (l_conf.troop > r_conf.troop)
                        return 1;
                    else if (l_conf.troop == r_conf.troop)
                    {
                        if (l_conf.lv > r_conf.lv)
                            return 1;
                        else if (l_conf.lv == r_conf.lv)
                            return 0;
                        return -1;
                    }
                    return -1;
                });
            }

            int lv = 0;
            for (int i = 0; i < itemList.Count; i++)
            {
                // A selected troop tab other than -1 limits the cells to glyphs of that troop.
                if (GlyphsTroopCell.selectCell.troopId != -1)
                {
                    GlyphsConfigExpand conf = Grid.GetGlyphsConfig(int.Parse(itemList[i].Key));
                    if (conf.troop != GlyphsTroopCell.selectCell.troopId)
                        continue;
                }
                // lv is the number handed to the cell: the cost in Compose, otherwise the count of
                // unloaded copies. Entries with 0 get no cell.
                if (state == BagState.Compose)
                    lv = itemList[i].Value;
                else
                    lv = PlayerData.Instance.UnloadedGlyphsCount(int.Parse(itemList[i].Key));
                if (lv > 0)
                {
                    GlyphsCell cell = cell_container.GetObject();
                    cell_container.MoveNext();
                    cell.Initial(int.Parse(itemList[i].Key), lv);
                }

            }
            grid.Reposition();
            scroll.ResetPosition();
            scroll.gameObject.SetActive(false);
            scroll.gameObject.SetActive(true);
            cell_container.UnifyRest(null);
    }

    void MoveAway(MonoBehaviour unused) {
        unused.gameObject.SetActive(false);
    }

    void OnClickLimit(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        // The tab's position plus one gives its level. Clicking the active tab clears the filter,
        // clicking another tab replaces it, and then both lists are rebuilt while keeping the
        // troop selection.
        int id = System.Array.FindIndex(level_btns, delegate (UISprite m) { return m.gameObject == go; }) + 1;
        if (id == level_limit)
        {
            UnsetLimitLevel(level_btns[id - 1]);
        }
        else
        {
            if (level_limit > 0)
            {
                UnsetLimitLevel(level_btns[level_limit - 1]);
            }
            SetLimitLevel(level_btns[id - 1]);
        }
        CheckLimitSprite();
        RefreshTroopScrollView(true);
        RefreshScrollview();
    }

    void CheckLimitSprite()
    {
        // In Compose the limit is 0, so every level tab is hidden. Otherwise, tabs up to level_max
        // whose level occurs in the data are shown and packed left to right; with levels 1 and 3
        // present, tab 1 sits at the start, tab 3 one offset to its right, and tab 2 is hidden.
        int limit = state == BagState.Compose ? 0 : level_max;
        int l = 0;
        for (int i = 0; i < level_btns.Length; i++)
        {
            // Every tab looks selected while no filter is set; with a filter, only its tab does.
            level_btns[i].spriteName = level_limit <= 0 || level_limit == i + 1 ? "glyphs_star_select" : "glyphs_star_normal";
            if (i < limit && _enabled_lv.Contains(i + 1))
            {
                level_btns[i].gameObject.SetActive(true);
                level_btns[i].transform.localPosition = new Vector3(_lv_tab_start_x + l * _lv_tab_offset_x, _lv_tab_start_y, 0); 
                l++;
            }
            else
            {
                level_btns[i].gameObject.SetActive(false);
            }
        }
    }

    void SetLimitLevel(UISprite selBtn)
    {
        // A null button clears the filter; OnEnable calls it this way.
        if (selBtn == null)
        {
            if (level_limit > 0)
            {
                UnsetLimitLevel(level_btns[level_limit - 1]);
            }
            level_limit = 0;
            return;
        }
        else
        {
            int id = System.Array.FindIndex(level_btns, delegate(UISprite m) { return m == selBtn; }) + 1;
            level_limit = id;
        }

    }

    void UnsetLimitLevel(UISprite selBtn)
    {
        // Clears the filter only when the given button is the active one.
        int id = System.Array.FindIndex(level_btns, delegate (UISprite m) { return m == selBtn; }) + 1;
        if (id == level_limit)
        {
            level_limit = 0;
        }
    }
}
