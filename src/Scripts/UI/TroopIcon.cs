/*
 * Shows a troop, hero or hero-chip image through IconBase, and keeps the ID it currently shows in
 * crtID so a click can report it to an optional callback registered in Awake. SetTroopID tints
 * every assigned part white or gray to mark the icon enabled or disabled, while SetHeroInfo picks
 * a frame sprite from the hero's progress. Shake, MovePos and AlphaTrans start NGUI tweens. Each
 * tween is held in its own field, and a new one starts only while that field compares equal to
 * null. The move and fade tweens destroy themselves when they finish, so they can be started
 * again.
 */
using UnityEngine;

public class TroopIcon : IconBase
{
    /// <summary>
    /// ID of whatever was shown last: a troop, hero or chip ID, set by SetTroopID, SetHeroInfo or
    /// SetChipID and passed to the click callback.
    /// </summary>
    protected int crtID;
    bool isEnable;
    /// <summary>
    /// Set by SetTrial. Only a positive value shows the trial label.
    /// </summary>
    public int trialId;

    /// <summary>
    /// Receives the clicked GameObject and crtID. While it is null, clicks do nothing.
    /// </summary>
    System.Action<GameObject, int> clickCallback;

    public int GetTroopID()
    {
        return crtID;
    }

    protected override void Awake()
    {
        base.Awake();
        UIEventListener.Get(gameObject).onClick += OnClickIcon;
    }
    void OnClickIcon(GameObject go)
    {
        if (clickCallback != null)
        {
            // Passes crtID as it is at click time, so an icon re-filled after the callback was set
            // reports its new ID.
            clickCallback(go, crtID);
        }
    }
    public void SetClickCallback(System.Action<GameObject, int> callback){
        clickCallback = callback;
    }

    public virtual void SetTroopID(int id, bool enable = true, bool circleIcon = false)
    {
        crtID = id;
        SetIconInfo(id, 1, circleIcon ? Shape.Circle : Shape.Square);

        isEnable = enable;
        // Each part is tinted only if its reference is assigned, so icons without a background,
        // frame or amount label still work.
        if (isEnable)
        {
            if (spr_icon != null)
                spr_icon.color = Color.white;
            if (spr_icon_bg != null)
                spr_icon_bg.color = Color.white;
            if (spr_icon_frame != null)
                spr_icon_frame.color = Color.white;
            if (lbl_amount != null)
                lbl_amount.color = Color.white;
        }
        else
        {
            if (spr_icon != null)
                spr_icon.color = Color.gray;
            if (spr_icon_bg != null)
                spr_icon_bg.color = Color.gray;
            if (spr_icon_frame != null)
                spr_icon_frame.color = Color.gray;
            if (lbl_amount != null)
                lbl_amount.color = Color.gray;
        }
    }

    public void SetTrial(int id)
    {
        trialId = id;
        // Zero or a negative ID hides the trial label.
        lbl_trial.gameObject.SetActive(trialId > 0);
    }

    public virtual void SetHeroInfo(HeroInfo info)
    {
        // A null info returns early and leaves the previous ID and image in place.
        if (info == null)
            return;

        crtID = info.id;

        SetIconInfo(info.id, 1, Shape.Square);

        if (spr_icon_frame != null)
        {
            spr_icon_frame.gameObject.SetActive(true);

            // Skill level is checked first. A hero at both max level and max skill gets frame 3, a
            // hero at max level only gets frame 2, and any other hero gets frame 1.
            if (info.skillLV >= GlobalConfig.SKILL_LEVEL_MAX) {
                spr_icon_frame.spriteName = "icon_frame_3";
            }
            else if (info.level >= GlobalConfig.HERO_LEVEL_MAX) {
                spr_icon_frame.spriteName = "icon_frame_2";
            }
            else {
                spr_icon_frame.spriteName = "icon_frame_1";
            }
            // Gives the frame an 11:13 aspect from its current width; for example, width 110
            // becomes height 130.
            spr_icon_frame.height = Mathf.RoundToInt((float)spr_icon_frame.width * 13f / 11f);
        }
    }

    public virtual void SetChipID(int id, bool circleIcon = false)
    {
        crtID = id;
        if (circleIcon) {
            // Chips are looked up by sprite key, so id 7 becomes "herochip7", while crtID keeps
            // the bare number 7.
            SetIconInfo("herochip" + id, 1, Shape.Circle);
        }
        else {
            SetIconInfo("herochip" + id, 1, Shape.Square);
        }
    }

    TweenRotation rotateTween;
    /// <summary>
    /// Rocks the icon between -5 and 5 degrees around z, ping-ponging every 0.2 seconds. Calls made
    /// while a shake is running do nothing.
    /// </summary>
    public void Shake()
    {
        if (rotateTween == null)
        {
            // The target rotation passed to Begin is replaced at once by the from and to values
            // below.
            rotateTween = TweenRotation.Begin(gameObject, 0.2f, Quaternion.Euler(Vector3.zero));
            rotateTween.from = new Vector3(0, 0, -5);
            rotateTween.to = new Vector3(0, 0, 5);
            rotateTween.style = UITweener.Style.PingPong;
        }
    }
    public void StopShake()
    {
        if (rotateTween != null)
        {
            DestroyImmediate(rotateTween);
            // Destroying the tween leaves the icon at whatever angle it had reached, so the
            // rotation is reset to zero.
            this.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }
    }

    TweenPosition positionTween;
    public void MovePos(Vector3 from, Vector3 to, float time = 0.2f)
    {
        if (positionTween == null)
        {
            // The snap to from happens only when no move is running. A call made during a move is
            // ignored entirely, from included.
            gameObject.transform.localPosition = from;
            positionTween = TweenPosition.Begin(gameObject, time, to);
            positionTween.SetOnFinished(OnFinishMove);
        }
    }

    TweenColor alphaTween;
    public void AlphaTrans(float from, float to, float time)
    {
        if (alphaTween == null)
        {
            // Fades only a UISprite on this same object. Without one, the call does nothing and
            // alphaTween stays null.
            UISprite spr = GetComponent<UISprite>();
            if (spr != null)
            {
                // Only alpha changes: the sprite keeps its RGB, is set to alpha from at once and
                // then tweens to alpha to.
                Color fromColor = spr.color;
                Color toColor = spr.color;
                fromColor.a = from;
                toColor.a = to;
                spr.color = fromColor;
                alphaTween = TweenColor.Begin(gameObject, time, toColor);
                alphaTween.SetOnFinished(OnFinishAlphaTrans);
            }
        }
    }

    void OnFinishMove()
    {
        // After the destroy, positionTween compares equal to null under Unity's rules, which lets
        // MovePos start again.
        if (positionTween != null)
            DestroyImmediate(positionTween);
    }

    void OnFinishAlphaTrans()
    {
        // Clears the fade guard the same way, so AlphaTrans can run again.
        if (alphaTween != null)
            DestroyImmediate(alphaTween);
    }
}
