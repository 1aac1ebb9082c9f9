/*
 * Slide-in panel driven by position tweens. Awake hooks the tween that ends last, so closing
 * completes once after every tween has finished. OpenView activates the panel, replays each tween
 * from the start and shows the mouse mask. CloseView hides the mask, fires the pre-exit callback
 * and reverses the tweens; when the hooked tween ends, the exit callback runs and the panel
 * deactivates. SuddenClose skips animation and both callbacks.
 */
using UnityEngine;

public class TabView : MonoBehaviour {
    public TweenPosition[] tween_open;
    public GameObject go_mouseMask;

    /// <summary>
    /// exitCallback runs after closing finishes. exitPrevCallback runs as soon as CloseView starts.
    /// </summary>
    private UIEventListener.VoidDelegate exitCallback;
    private UIEventListener.VoidDelegate exitPrevCallback; 
    
    private bool isOpen;

    public bool IsOpen()
    {
        return isOpen;
    }

    protected virtual void Awake()
    {
        TweenPosition longestTween = null;
        // Starting at float.MinValue means the first tween is always chosen. With no tweens,
        // nothing is hooked and CloseView finishes directly.
        float max = float.MinValue;
        for (int i = 0; i < tween_open.Length; ++i)
        {
            var tween = tween_open[i];
            // The end time is delay plus duration. For example, 0.2 + 0.3 = 0.5 beats 0.4 + 0.0.
            var time = tween.delay + tween.duration;
            if (time > max)
            {
                longestTween = tween;
                max = time;
            }
        }

        if (longestTween != null)
        {
            // The hook also fires when opening finishes, but OnFinishTween does nothing while
            // isOpen is true.
            longestTween.AddOnFinished(OnFinishTween);
        }
    }
	protected virtual void Reset()
    {
    }
    protected virtual void OnSuddenClose()
    {
    }
    protected virtual void OnClose()
    {
    }
    public void OpenView()
    {
        // Calling OpenView again while open does nothing, including the Reset hook.
        if (!isOpen)
        {
            isOpen = true;

            gameObject.SetActive(true);

            if (tween_open.Length > 0)
            {
                for (int i = 0; i < tween_open.Length; ++i)
                {
                    var tween = tween_open[i];
                    tween.enabled = true;
                    tween.PlayForward();
                    tween.ResetToBeginning();
                    // NGUI's ResetToBeginning rewinds according to the current direction. Calling
                    // PlayForward first makes the reset go to the start before playing forward.
                    tween.PlayForward();
                }
                if (go_mouseMask != null)
                {
                    go_mouseMask.SetActive(true);
                }
            }

            Reset();
        }
    }

    public void CloseView()
    {
        if (isOpen)
        {
            // Only the OnClose hook depends on having been open. The mask, the pre-exit callback
            // and the reverse play run even when already closed.
            OnClose();
        }

        isOpen = false;

        if (go_mouseMask != null)
        {
            go_mouseMask.SetActive(false);
        }

        if (exitPrevCallback != null)
        {
            exitPrevCallback(gameObject);
        }

        if (tween_open.Length > 0)
        {
            for (int i = 0; i < tween_open.Length; ++i)
            {
                var tween = tween_open[i];
                tween.enabled = true;
                tween.PlayReverse();
            }
        }
        else
        {
            // With no tweens, the finish step runs immediately and deactivates the panel.
            OnFinishTween();
        }
    }
    
    public void SuddenClose()
    {
        // Tweens are parked at their start and disabled. No exit callback fires; only the
        // OnSuddenClose hook does.
        isOpen = false;
        for (int i = 0; i < tween_open.Length; ++i)
        {
            var tween = tween_open[i];
            tween.PlayForward();
            tween.ResetToBeginning();
            tween.enabled = false;
        }
        gameObject.SetActive(false);

        if (go_mouseMask != null)
        {
            go_mouseMask.SetActive(false);
        }

        OnSuddenClose();
    }

    private void OnFinishTween()
    {
        // This acts only after a close, so finishing an open tween leaves the panel visible.
        if (!isOpen)
        {
            if (exitCallback != null)
            {
                exitCallback(gameObject);
            }
            gameObject.SetActive(false);
        }
    }

    public void SetExitCallback(UIEventListener.VoidDelegate callback)
    {
        exitCallback = callback;
    }
    public void SetExitPrevCallback(UIEventListener.VoidDelegate callback)
    {
        exitPrevCallback = callback;
    }
}
