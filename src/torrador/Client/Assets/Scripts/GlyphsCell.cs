/*
 * Shows one glyph in the bag window and runs the action for the window's mode. The shared static
 * GlyphsBagWin.state decides both the label set in Initial and the branch OnClickButton takes:
 * Load equips the glyph into the seat stored in GlyphsSeat.selectIndex, Bag decomposes it into
 * dust, and any other state composes it. Initial must run before a click because it stores the
 * glyph id that every action uses. Results are announced through NotificationCenter; GLYPHS_SELECT
 * is one that GlyphsTab listens for.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class GlyphsCell : MonoBehaviour
{
    private int glyphsId;
    private GlyphsBagWin.BagState state;
    public IconBase glyphsIcon;

    public UIButton apply_btn;      //装备按钮
    public UILabel  apply_lab;      //装备按钮上的字
    public UILabel  name_txt;        //名称和技能描述
    public UILabel  num_txt;        //数量
    public UILabel compose_lbl;

    void Start()
    {

    }

    void Update()
    {
    }

    /// <summary>
    /// antiType 1 or 2 picks skill_des_114, 3 or 4 picks skill_des_113, and any other value picks
    /// skill_des_111. The config value is formatted with {0:p}, so 0.15 shows as a percentage of
    /// about 15.
    /// </summary>
    public void Initial(int id, int num)
    {
        glyphsId = id;
        GlyphsConfigExpand cofing = Grid.GetGlyphsConfig(id);
        EnetityInfo py = Grid.GetEnetityInfoByID(cofing.troop);
        name_txt.text = " " + Localization.Get(py.name) + " [" + Localization.Get("glyphs") + "]";

        if ((int)py.antiType == 1 || (int)py.antiType == 2)
        {
            name_txt.text += "\n" + Localization.Format("skill_des_114",string.Empty, string.Format("{0:p}", cofing.value));
        }
        else if ((int)py.antiType == 3 || (int)py.antiType == 4)
        {
            name_txt.text += "\n" + Localization.Format("skill_des_113", string.Empty, string.Format("{0:p}", cofing.value));
        }
        else
        {
            name_txt.text += "\n" + Localization.Format("skill_des_111", string.Empty, string.Format("{0:p}", cofing.value));
        }

        // The mode is read from the static state at this moment, so a cell built before the state
        // changes keeps its old label.
        if (GlyphsBagWin.state == GlyphsBagWin.BagState.Load)
        {
            apply_lab.text = Localization.Get("glyphs-load");
            num_txt.text = string.Format(" {0}: {1}", Localization.Get("num"), num);

        }
        else if(GlyphsBagWin.state == GlyphsBagWin.BagState.Bag)
        {
            apply_lab.text = Localization.Get("decompose");
            num_txt.text = string.Format(" {0}: {1}", Localization.Get("num"), num);
        }
        else
        {
            // In compose mode, num is shown on the button next to the dust mark and the count line
            // is left empty.
            apply_lab.text = string.Format("(dust){0} {1}", num, Localization.Get("compose"));
            num_txt.text = string.Empty ;
        }

        SetGlyphsIcon(id);
    }

    public void OnClickButton()
    {
        if (GlyphsBagWin.state == GlyphsBagWin.BagState.Load)
        {
            OnClickLoad();
        }
        else if (GlyphsBagWin.state == GlyphsBagWin.BagState.Bag)
        {
            OnClickDecompose();
        }
        else
        {
            OnClickCompose();
        }
    }


    /// <summary>
    /// Counts equipped glyphs in formation 0 that belong to the same troop, skipping empty (0) and
    /// locked (-1) slots. With glyphs_troop_limit 2 and two such glyphs already equipped, num
    /// reaches 2 and the load is refused.
    /// </summary>
    private void OnClickLoad()
    {
        //找出已装备的银月数量
        GlyphsConfigExpand cofing = Grid.GetGlyphsConfig(glyphsId);
        int troopId = (int)cofing.troop;
        var firstFormation = Singleton<PlayerData>.Instance.glyphsList[0];
        int num = 0;
        float limit = Grid.GetGameConfig("glyphs_troop_limit");
        for (int i = 0; i < firstFormation.Count; i++)
        {
            if (firstFormation[i] > 0)
            {
                var itemCfg= Grid.GetGlyphsConfig(firstFormation[i]);

                if (itemCfg.troop == troopId)
                {
                    num++;
                }
            }
        }
        if (num >= limit)
        {
            Alert.Init(Localization.Format("glyphs-troop-limit", limit));
            return;
        }


        // Loads into the seat last clicked, as recorded in GlyphsSeat.selectIndex. GLYPHS_SELECT
        // on success makes GlyphsTab redraw its seats.
        WebSocketClient.instance.GlyphsLoad(0, GlyphsSeat.selectIndex, glyphsId,
            s =>
            {
                if (s)
                {
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_SELECT);
                }
                return s;
            }
            );
    }

    private void OnClickDecompose()
    {
        // Everything runs inside the CheckSafetyCode callback, so nothing happens until that check
        // calls back.
        Singleton<PlayerData>.Instance.CheckSafetyCode(() => {
            SoundManager.PlaySFX("Sounds/sfx/decide");

            GameObject popGo = MyPage.RootPopUp("DonateWin");
            DonateWin win = popGo.GetComponent<DonateWin>();
            GlyphsConfigExpand config = Grid.GetGlyphsConfig(glyphsId);
            // The reward is glyphs_compose_factor raised to the glyph level, then scaled by the
            // troop adjust rate and truncated. A factor of 3 at level 2 gives 9, and a rate of 0.5
            // turns that into 4.
            int dust = (int)Mathf.Pow(Grid.GetGameConfig("glyphs_compose_factor"), config.lv);
            float adjustRate = Grid.GetTroopAdjust(config.troop);
            dust = (int)(dust * adjustRate);
            win.Initial(Localization.Get("glyphs") + Localization.Get("decompose"),
                "(gly)", "(dust)", dust, Singleton<PlayerData>.Instance.UnloadedGlyphsCount(glyphsId) ,1, 1, num =>
                {
                    // A request for more than the unused count means some copies are equipped, so
                    // the player is first told which formations hold them.
                    int count = Singleton<PlayerData>.Instance.UnusedGlyphsCount(glyphsId);
                    if (num > count)
                    {
                        //执行装配中使用的银月分解时，弹出提示，提示玩家分解中的银月属于哪个部队。
                        //如果玩家在该部队装备了多套银月，提示文字为：“装配方案1、装配方案4，分解时将联动解装银月。”
                        //如果玩家没有装备多套银月，提示文字为：“装配方案1，分解时将联动解装银月。”
                        string toastText = string.Empty;
                        // Each formation holding the glyph is named once, by its own name or by
                        // formation-plan-txt and its 1-based number, and the names are joined with
                        // commas.
                        for (int i = 0; i < Singleton<PlayerData>.Instance.formation.Count; i++)
                        {
                            //方案1是个数组
                            var input = Singleton<PlayerData>.Instance.formation[i];
                            if (input.glyphs == null)
                            {
                                continue;
                            }

                            for (int j = 0; j < input.glyphs.Count; j++)
                            {
                                var cuurTestIdx = input.glyphs[j];
                                if (glyphsId == cuurTestIdx)
                                {
                                    string curr = string.IsNullOrEmpty(input.name) ? string.Format("{0} {1}", Localization.Get("formation-plan-txt"), i + 1) : input.name;

                                    toastText = (string.IsNullOrEmpty(toastText) ? curr : string.Format("{0},{1}", toastText, curr));
                                    // Stops at the first match, so a formation holding several
                                    // copies is listed only once.
                                    break;
                                }
                            }
                        }
                        
                        Alert.Init(Localization.Format("decompose-warning", string.Format("[FF8800]{0}[-]",toastText)), () => {

                            WebSocketClient.instance.GlyphsDecompose(glyphsId, num,
                                s =>
                                {
                                    if (s)
                                    {
                                        //通知方案改变,判断数据的troopID是在顶上的三个槽中
                                        int troopID =(int)config.troop;
                                        // GLYPHS_SELL carries the troop id so listeners can tell
                                        // which troop lost glyphs.
                                        Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_SELL, troopID);
                                        SoundManager.PlaySFX("Sounds/sfx/common_coin_change");
                                    }
                                    return s;
                                }
                                );
                        });
                    }
                    else
                    {
                        WebSocketClient.instance.GlyphsDecompose(glyphsId, num,
                        s =>
                        {
                            if (s)
                            {
                                //通知方案改变,判断数据的troopID是在顶上的三个槽中
                                int troopID = (int)config.troop;
                                Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_SELL, troopID);
                                SoundManager.PlaySFX("Sounds/sfx/common_coin_change");
                            }
                            return s;
                        }
                        );
                    }
                });
            // When the troop is under adjustment, the window also shows the dust computed from
            // glyphs_decompose_factor, which defaults to 0. Reassigning dust here does not change
            // the amount already passed to win.Initial.
            if (Grid.InTroopAdjust(config.troop) )
            {
                float rate = Grid.GetGameConfig<float>("glyphs_decompose_factor", 0);
                dust = (int)Mathf.Pow(Grid.GetGameConfig("glyphs_compose_factor"), config.lv);
                int trueDust = (int)(dust * rate);

                //该兵种分解将没有奖励，请提前了解本周避兵情况
                win.ShowAdjustInfo(trueDust, config.troop);
            }
        }
        );
    }

    private void OnClickCompose()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        GlyphsConfigExpand config = Grid.GetGlyphsConfig(glyphsId);
        // The cost is glyphs_compose_factor raised to the glyph level; a factor of 3 at level 2
        // costs 9 dust.
        int dust = (int)Mathf.Pow(Grid.GetGameConfig("glyphs_compose_factor"), config.lv);

        Alert.Init(Localization.Format("glyphs-compose-cost", "(dust)" + dust),
            () => {
                // Dust is checked after the player confirms, against the current balance, so the
                // server is not asked when the local total is short.
                if (Singleton<PlayerData>.Instance.glyphsDust < dust)
                {
                    Alert.Init(Localization.Get("glyphs-dust-not-enough"));
                    return;
                }

                WebSocketClient.instance.Glyphscompose(glyphsId,
                    s =>
                    {
                        if (s)
                        {
                            Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_COMPOSE);
                            SoundManager.PlaySFX("Sounds/sfx/battle_fury_full");
                        }
                        return s;
                    }
                    );
            });

    }

    private void SetGlyphsIcon(int id)
    {
        glyphsIcon.SetIconInfo(string.Format("glyphs{0}", id), 1, IconBase.Shape.Square);
    }
}
