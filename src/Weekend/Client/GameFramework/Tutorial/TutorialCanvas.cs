/*
 * Draws the tutorial overlay: a darkening cover that catches screen clicks, pointing hands, hint
 * sprites, frames, arrows, text labels, a skip button and a full-screen fade. A single scene
 * instance registers itself in Awake, and every other class drives it through static entry points
 * that do nothing while no instance exists. Most drawing goes through DoCommand, which passes a
 * TCommand and an untyped argument array to Excute; each command unboxes its arguments in a fixed
 * order. Clicks on the cover, the skip button and the scroll text are sent back as
 * NotificationCenter notifications, and fades run as coroutines that CLEAR_CANVAS can stop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Layout of one arrow: world position, rotation about z in degrees, width and height in widget
/// units, and a sprite name. SHOW_ARROW reads position, rotation and size; SHOW_ARROW_SHAKE also
/// applies the sprite name.
/// </summary>
public class ArrowInfo
{
    public Vector3 pos;
    public float rotate;
    public Vector2 size;
    public string sprite;

    public ArrowInfo(Vector3 p, float r, Vector2 s, string str)
    {
        pos = p;
        rotate = r;
        size = s;
        sprite = str;
    }
}

public class TutorialCanvas : MonoBehaviour {

    public UIWidget widget_hand;
	public UIWidget widget_hand_press;
    public UIWidget widget_hand_drag;
    public UISprite spr_hint;
    public UISprite spr_hint_frame;
    public UILabel lbl_text;
    public UISprite spr_cover;
    public UIButton btn_skip;
    public UILabel lbl_skip;
    public UISprite spr_hint_arrow;
    public UISprite spr_anim_frame;
    public UISprite spr_hint_arrow_shake;
    public UISprite spr_fade_cover;
    public UILabel lbl_scroll_text;
    public UISprite spr_anim_arrow;
    public UITweener[] tweens_hint;
    
    public UIPanel ui_container;

    /// <summary>
    /// Pool of arrow sprites, seeded in Awake with the spr_hint_arrow template and grown on demand
    /// by GetArrow, so index 0 is always the template itself.
    /// </summary>
    List<UISprite> list_arrows;
    /// <summary>
    /// Pool of animated frames, seeded with spr_anim_frame and grown by GetAnimFrame in the same
    /// way as the arrow pool.
    /// </summary>
    List<UISprite> list_frames;

    /// <summary>
    /// Chooses what a click on the cover does: when true, it raises TUTORIAL_SCREEN_CLICK; when
    /// false, it only replays the hint tweens. Set by SCREEN_LISTEN and cleared by the static
    /// Reset.
    /// </summary>
    bool listenScreenClick;

    /// <summary>
    /// Values are grouped by hundreds: setup commands below 100, SHOW commands from 100, HIDE
    /// commands from 200 and fades from 300. Each SHOW value has its HIDE counterpart at the value
    /// plus 100.
    /// </summary>
    public enum TCommand
    {
        //Reset
        CLEAR_CANVAS = 0,
        SCREEN_LISTEN = 10,
        ENABLE_SKIP = 11,
        //Show
        SHOW_COVER = 100,
        SHOW_HAND = 101,
        SHOW_HINT = 102,
        SHOW_TEXT = 103,
        SHOW_HINT_FRAME = 104,
        SHOW_ARROW = 105,
        SHOW_DRAG_HAND = 106,
        SHOW_SCROLL_TEXT = 107,
        SHOW_ARROW_SHAKE = 108,
        SHOW_ANIM_FRAME = 109,
        SHOW_ANIM_ARROW = 110,
        SHOW_HAND_PRESS = 111,
        //Hide
        HIDE_COVER = 200,
        HIDE_HAND = 201,
        HIDE_HINT = 202,
        HIDE_TEXT = 203,
        HIDE_HINT_FRAME = 204,
        HIDE_ARROW = 205,
        HIDE_DRAG_HAND = 206,
        HIDE_SCROLL_TEXT = 207,
        HIDE_ARROW_SHAKE = 208,
        HIDE_ANIM_FRAME = 209,
        HIDE_ANIM_ARROW = 210,
        HIDE_HAND_PRESS = 211,
        //Fade
        FADE_IN_AND_OUT = 300,
        FADE_OUT_TEXT = 301,
    };

    public static UIPanel UIContainer
    {
        get { return _instance.ui_container; }
    }

    private static TutorialCanvas _instance;
    /// <summary>
    /// Stores this instance for the static API, hooks the three click handlers, and seeds both
    /// sprite pools with their scene templates. This must run before any DoCommand call, because
    /// Excute reads the pools.
    /// </summary>
    void Awake()
    {
        _instance = this;

        UIEventListener.Get(spr_cover.gameObject).onClick += OnClickCover;
        btn_skip.onClick.Add(new EventDelegate(OnClickSkip));
        UIEventListener.Get(lbl_scroll_text.gameObject).onClick += OnClickScrollText;

        list_arrows = new List<UISprite>();
        list_arrows.Add(spr_hint_arrow);

        list_frames = new List<UISprite>();
        list_frames.Add(spr_anim_frame);
    }

    void OnClickSkip()
    {
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_SKIP);
    }

    void OnClickScrollText(GameObject go)
    {
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_SCROLL_TEXT_CLICK);
    }

    /// <summary>
    /// The cover sprite receives screen clicks whenever it is active. That includes its
    /// near-transparent state from SHOW_COVER false, in which it is almost invisible yet still
    /// handles clicks.
    /// </summary>
    void OnClickCover(GameObject go)
    {
        if (listenScreenClick)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_SCREEN_CLICK);
        }
        else if (spr_hint.gameObject.activeSelf)
        {
            MyUtils.PlayTweens(tweens_hint);
        }
    }

    public static void Enable(bool b)
    {
        if (_instance == null)
        {
            return;
        }

        _instance.gameObject.SetActive(b);
    }

    /// <summary>
    /// Clears every element and then shows the cover at its faint alpha. A fresh tutorial therefore
    /// starts with a click-catching layer but no visible darkening. The skip button is left as it
    /// was.
    /// </summary>
    public static void Reset()
    {
        if (_instance == null)
        {
            return;
        }

		_instance.listenScreenClick = false;
        _instance.Excute(TCommand.CLEAR_CANVAS);
        _instance.Excute(TCommand.SHOW_COVER, false);
    }

    public static Vector3 TextPos()
    {
        if (_instance == null)
        {
            return Vector3.zero;
        }

        return _instance.lbl_text.transform.position;
    }

    /// <summary>
    /// Callers must box each argument with its exact type (for example 1.5f rather than 1.5 for a
    /// float, and a Vector3 rather than a Vector2). Each unboxing cast in Excute otherwise throws
    /// InvalidCastException.
    /// </summary>
    public static void DoCommand(TCommand cmd, params object[] param)
    {
        if (_instance == null)
        {
            return;
        }

        _instance.Excute(cmd, param);
    }

    private void Excute(TCommand cmd, params object[] param)
    {
        switch (cmd)
        {
            case TCommand.CLEAR_CANVAS:
                // Stops running fades first, so no coroutine keeps changing alpha on elements that
                // are being reset.
                StopAllCoroutines();

                widget_hand.gameObject.SetActive(false);
				widget_hand_press.gameObject.SetActive(false);
                spr_hint.gameObject.SetActive(false);
                lbl_text.gameObject.SetActive(false);
                // Text colours are reset to white here because FadeOutText and FadeOutScrollText
                // lower their alpha. CLEAR_CANVAS is the only place that restores it.
                lbl_text.color = Color.white;
                lbl_scroll_text.gameObject.SetActive(false);
                lbl_scroll_text.color = Color.white;
                spr_cover.gameObject.SetActive(false);
                spr_hint_frame.gameObject.SetActive(false);
                widget_hand_drag.gameObject.SetActive(false);
                spr_fade_cover.gameObject.SetActive(false);
                spr_hint_arrow_shake.gameObject.SetActive(false);
                spr_anim_arrow.gameObject.SetActive(false);

                // Hides every pooled arrow and frame, including clones made by earlier SHOW_ARROW
                // or SHOW_ANIM_FRAME calls.
                for (int i = 0; i < list_arrows.Count; i++)
                {
                    list_arrows[i].gameObject.SetActive(false);
                }

                for (int i = 0; i < list_frames.Count; i++)
                {
                    list_frames[i].gameObject.SetActive(false);
                }

                break;
            case TCommand.SCREEN_LISTEN:
                // Expects a single bool argument. It takes effect on the next cover click.
                listenScreenClick = (bool)param[0];
                break;
            case TCommand.ENABLE_SKIP:
                // Expects a bool for visibility and an optional Vector3 local position. Without
                // the position, the button returns to a fixed default spot.
                btn_skip.gameObject.SetActive((bool)param[0]);
                if (param.Length > 1)
                {
                    btn_skip.transform.localPosition = (Vector3)param[1];
                }
                else
                {
                    btn_skip.transform.localPosition = new Vector3(568, 177);
                }
                break;
            case TCommand.SHOW_COVER:
                // Turning the object off and then on makes Unity call OnDisable and OnEnable on
                // its components even if it was already active. The bool argument then picks a
                // dark cover at alpha 0.63 or a nearly invisible one at 0.01.
                spr_cover.gameObject.SetActive(false);
                spr_cover.gameObject.SetActive(true);
                bool showCover = (bool)param[0];
                spr_cover.color = showCover ? new Color(0, 0, 0, 0.63f) : new Color(0, 0, 0, 0.01f);
                break;
            case TCommand.SHOW_HAND:
                widget_hand.gameObject.SetActive(true);
                // Expects a world-space position and an optional float scale that defaults to 1.
                // For example, passing 1.5f makes the hand 1.5 times its normal size in every
                // axis.
                Vector3 pH = (Vector3)param[0];
                float sH = param.Length > 1 ? (float)param[1] : 1.0f;
                widget_hand.transform.position = pH;
                widget_hand.transform.localScale = Vector3.one * sH;
                break;
			case TCommand.SHOW_HAND_PRESS:
				widget_hand_press.gameObject.SetActive(true);
				Vector3 pHp = (Vector3)param[0];
				float sHp = param.Length > 1 ? (float)param[1] : 1.0f;
				widget_hand_press.transform.position = pHp;
				widget_hand_press.transform.localScale = Vector3.one * sHp;
				break;
            case TCommand.SHOW_HINT:
                spr_hint.gameObject.SetActive(true);
                // The hint tweens restart every time the hint is shown, before the sprite is moved
                // to its world position.
                MyUtils.PlayTweens(tweens_hint);
                Vector3 pHint = (Vector3)param[0];
                spr_hint.transform.position = pHint;
                break;
            case TCommand.SHOW_TEXT:
                lbl_text.gameObject.SetActive(true);
                // Expects a local position, a pivot, the text and an optional int width that
                // defaults to 320. Unlike the hand and hint commands, the position here is local
                // to the label's parent.
                Vector3 pos = (Vector3)param[0];
                UIWidget.Pivot pivot = (UIWidget.Pivot)param[1];
                string txt = (string)param[2];
                if (param.Length > 3)
                {
                    int w = (int)param[3];
                    lbl_text.width = w;
                }
                else
                {
                    lbl_text.width = 320;
                }
                lbl_text.text = txt;
                lbl_text.pivot = pivot;
                lbl_text.transform.localPosition = pos;
                break;
            case TCommand.SHOW_HINT_FRAME:
                spr_hint_frame.gameObject.SetActive(true);
                Vector3 posH = (Vector3)param[0];
                // Expects a world position and a Vector2 size. The size is truncated toward zero,
                // so 99.7 becomes 99. SHOW_ANIM_FRAME rounds instead, so the same size gives 100
                // there.
                Vector2 sizeH = (Vector2)param[1];
                spr_hint_frame.transform.position = posH;
                spr_hint_frame.width = (int)sizeH.x;
                spr_hint_frame.height = (int)sizeH.y;
                break;
            case TCommand.SHOW_ARROW:
                // Places one pooled arrow per ArrowInfo, cloning templates as needed. Arrows with
                // an index past the list length keep whatever state they had, so HIDE_ARROW or
                // CLEAR_CANVAS is what clears leftovers from a longer earlier list.
                List<ArrowInfo> list_info = (List<ArrowInfo>)param[0];
                for (int i = 0; i < list_info.Count; i++)
                {
                    ArrowInfo info = list_info[i];
                    UISprite arrow = GetArrow(i);
                    arrow.gameObject.SetActive(true);
                    arrow.width = (int)info.size.x;
                    arrow.height = (int)info.size.y;
                    arrow.transform.position = info.pos;
                    arrow.transform.rotation = Quaternion.Euler(new Vector3(0, 0, info.rotate));

                    // Each arrow, including every clone, must carry a TweenScale, which is
                    // restarted so the pulse begins from its first frame.
                    TweenScale tween = arrow.GetComponent<TweenScale>();
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
                break;
            case TCommand.SHOW_ANIM_ARROW:
                Vector3 posA = (Vector3)param[0];
                spr_anim_arrow.gameObject.SetActive(true);
                spr_anim_arrow.transform.position = posA;

                // Restarts every tweener on the animated arrow, not just one type, so all of its
                // combined motions begin together.
                UITweener[] tweenA = spr_anim_arrow.GetComponents<UITweener>();
                foreach (UITweener tween in tweenA)
                {
                    tween.ResetToBeginning();
                    tween.PlayForward();
                }
                break;
            case TCommand.SHOW_ANIM_FRAME:
                // Expects a pool index, a world position and a Vector2 size. The index picks which
                // frame to use, so several frames can be on screen at once. The TweenAlpha is
                // optional.
                int index = (int)param[0];
                Vector3 posF = (Vector3)param[1];
                Vector2 sizeF = (Vector2)param[2];
                UISprite frame = GetAnimFrame(index);
                frame.gameObject.SetActive(true);
                frame.transform.position = posF;
                frame.width = Mathf.RoundToInt(sizeF.x);
                frame.height = Mathf.RoundToInt(sizeF.y);
                TweenAlpha tweenF = frame.GetComponent<TweenAlpha>();
                if (tweenF != null)
                {
                    tweenF.ResetToBeginning();
                    tweenF.PlayForward();
                }
                break;
            case TCommand.SHOW_ARROW_SHAKE:
                ArrowInfo info_s = (ArrowInfo)param[0];
                UISprite arrow_s = spr_hint_arrow_shake;
                arrow_s.gameObject.SetActive(true);
                arrow_s.width = (int)info_s.size.x;
                arrow_s.height = (int)info_s.size.y;
                arrow_s.spriteName = info_s.sprite;
                arrow_s.transform.position = info_s.pos;
                arrow_s.transform.rotation = Quaternion.Euler(new Vector3(0, 0, info_s.rotate));

                // The bob runs from the arrow's new local position to a point above it by 10% of
                // its height. For a height of 60, that is 6 units up. The start point is read
                // after the world position has been set, so it reflects the new placement.
                TweenPosition tweenP = arrow_s.GetComponent<TweenPosition>();
                tweenP.from = arrow_s.transform.localPosition;
                Vector3 to = tweenP.from;
                to.y += info_s.size.y * 0.1f;
                tweenP.to = to;
                tweenP.ResetToBeginning();
                tweenP.PlayForward();
                break;
            case TCommand.SHOW_DRAG_HAND:
                widget_hand_drag.gameObject.SetActive(true);
                Vector3 posD = (Vector3)param[0];
                widget_hand_drag.transform.position = posD;
                break;
            case TCommand.SHOW_SCROLL_TEXT:
                lbl_scroll_text.gameObject.SetActive(true);
                // Expects a start and an end local position, a pivot and the text. The collider is
                // resized after the text changes, so the whole label stays clickable, and the
                // label then slides to the end position in 0.3 seconds.
                Vector3 posS1 = (Vector3)param[0];
                Vector3 posS2 = (Vector3)param[1];
                UIWidget.Pivot pivotS = (UIWidget.Pivot)param[2];
                string txtS = (string)param[3];
                lbl_scroll_text.text = txtS;
                lbl_scroll_text.pivot = pivotS;
                lbl_scroll_text.transform.localPosition = posS1;
                lbl_scroll_text.ResizeCollider();
                TweenPosition.Begin(lbl_scroll_text.gameObject, 0.3f, posS2);
                break;
            case TCommand.HIDE_SCROLL_TEXT:
                lbl_scroll_text.gameObject.SetActive(true);
                // Expects a float duration, over which FadeOutScrollText lowers the label's alpha.
                float outTimeS = (float)param[0];
                StartCoroutine(FadeOutScrollText(outTimeS));
                break;
            case TCommand.HIDE_COVER:
                spr_cover.gameObject.SetActive(false);
                break;
            case TCommand.HIDE_HAND:
                widget_hand.gameObject.SetActive(false);
                break;
			case TCommand.HIDE_HAND_PRESS:
				widget_hand_press.gameObject.SetActive(false);
				break;
            case TCommand.HIDE_HINT:
                spr_hint.gameObject.SetActive(false);
                break;
            case TCommand.HIDE_TEXT:
                lbl_text.gameObject.SetActive(false);
                break;
            case TCommand.HIDE_HINT_FRAME:
                spr_hint_frame.gameObject.SetActive(false);
                break;
            case TCommand.HIDE_ANIM_ARROW:
                spr_anim_arrow.gameObject.SetActive(false);
                break;
            case TCommand.HIDE_ARROW:
                for (int i = 0; i < list_arrows.Count; i++)
                {
                    list_arrows[i].gameObject.SetActive(false);
                }
                break;
            case TCommand.HIDE_ANIM_FRAME:
                for (int i = 0; i < list_frames.Count; i++)
                {
                    list_frames[i].gameObject.SetActive(false);
                }
                break;
            case TCommand.HIDE_ARROW_SHAKE:
                spr_hint_arrow_shake.gameObject.SetActive(false);
                break;
            case TCommand.HIDE_DRAG_HAND:
                widget_hand_drag.gameObject.SetActive(false);
                break;
            case TCommand.FADE_IN_AND_OUT:
                spr_fade_cover.gameObject.SetActive(true);
                // Expects three float durations, in seconds: fade in, hold at full cover, and fade
                // out.
                float dIn = (float)param[0];
                float dIdle = (float)param[1];
                float dOut = (float)param[2];
                StartCoroutine(FadeInAndOut(dIn, dIdle, dOut));
                break;
            case TCommand.FADE_OUT_TEXT:
                // Fades only lbl_text, using the given duration in seconds.
                float dt = (float)param[0];
                StartCoroutine(FadeOutText(dt));
                break;
        }
    }

    /// <summary>
    /// Returns the pooled arrow at the index, cloning the template under the same parent until the
    /// pool is large enough. For example, with one arrow in the pool, index 2 adds two clones and
    /// returns the second. A negative index returns null.
    /// </summary>
    UISprite GetArrow(int index)
    {
        if (index < 0)
        {
            return null;
        }

        for (int i = list_arrows.Count; i <= index; i++)
        {
            UISprite arrow = GameObjectPool.Instantiate<UISprite>(spr_hint_arrow.gameObject, spr_hint_arrow.parent.transform, Vector3.zero);
            list_arrows.Add(arrow);
        }

        return list_arrows[index];
    }

    /// <summary>
    /// Works like GetArrow, but clones spr_anim_frame into the frame pool.
    /// </summary>
    UISprite GetAnimFrame(int index)
    {
        if (index < 0)
        {
            return null;
        }

        for (int i = list_frames.Count; i <= index; i++)
        {
            UISprite frame = GameObjectPool.Instantiate<UISprite>(spr_anim_frame.gameObject, spr_anim_frame.parent.transform, Vector3.zero);
            list_frames.Add(frame);
        }

        return list_frames[index];
    }

    /// <summary>
    /// Raises alpha by elapsed time over inTime each frame. It then forces alpha to 1 and sends
    /// EMBATTLE_FADE_IN while the screen is fully covered. After an optional hold, it lowers alpha
    /// back over outTime, sends EMBATTLE_FADE_OUT and hides the cover. A zero inTime or outTime
    /// skips that ramp, leaving only the forced final alpha.
    /// </summary>
    IEnumerator FadeInAndOut(float inTime, float idleTime, float outTime)
    {
        float timer = 0;
        while (timer < inTime)
        {
            timer += Time.deltaTime;
            spr_fade_cover.alpha = timer / inTime;
            yield return 0;
        }

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_FADE_IN);

        spr_fade_cover.alpha = 1;

        if (idleTime > 0)
        {
            yield return new WaitForSeconds(idleTime);
        }

        timer = outTime;
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            spr_fade_cover.alpha = timer / outTime;
            yield return 0;
        }

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_FADE_OUT);

        spr_fade_cover.alpha = 0;
        spr_fade_cover.gameObject.SetActive(false);

        yield return 0;
    }

    /// <summary>
    /// Alpha goes from just under 1 toward 0 over outTime. The label stays active and transparent
    /// until HIDE_TEXT or CLEAR_CANVAS.
    /// </summary>
    IEnumerator FadeOutText(float outTime)
    {
        float timer = outTime;
        while (timer > 0)
        {
            timer -= Time.deltaTime;

            Color c = lbl_text.color;
            c.a = timer / outTime;
            lbl_text.color = c;

            yield return 0;
        }
    }

    IEnumerator FadeOutScrollText(float outTime)
    {
        float timer = outTime;
        while (timer > 0)
        {
            timer -= Time.deltaTime;

            Color c = lbl_scroll_text.color;
            c.a = timer / outTime;
            lbl_scroll_text.color = c;

            yield return 0;
        }
    }
}
