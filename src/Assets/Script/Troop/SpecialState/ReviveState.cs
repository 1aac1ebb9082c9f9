/*
 * Plays a troop's death animation, then its revive animation, and only when the second one ends
 * calls the troop's Revive with the stored HP percent and finishes. The curState setter plays the
 * matching clip and times it, frame count over ClipFps, whenever the value changes. Leave puts the
 * troop back to idle.
 */
using UnityEngine;

public class ReviveState : StateBase {
    private enum State : int { Die, Revive }

    private Troop target;
    private float percent;

    // Animation
    private float animTime;
    private State _state;

    private State curState {
        get {
            return _state;
        }

        set {
            if (_state != value) {
                _state = value;
                switch (_state) {
                    case State.Die: {
                            target.anim.Play("dead");
                            animTime = target.anim.CurrentClip.frames.Length / target.anim.ClipFps;
                            break;
                        }

                    case State.Revive: {
                            target.anim.Play("revive");
                            animTime = target.anim.CurrentClip.frames.Length / target.anim.ClipFps;
                            break;
                        }
                }
            }
        }
    }

    public ReviveState() { }

    public void Init(Troop troop, float hpPercent) {
        target = troop;
        percent = hpPercent;
        _priority = 10;
    }

    public override void Enter() {
        _isOver = false;

        // _state starts as Die by default, so it is set to Revive first to make the next
        // assignment a change that starts the death clip.
        _state = State.Revive;
        curState = State.Die;
    }

    public override void Leave() {
        // Leave clears target, so a second call does nothing.
        if (target != null) {
            target.anim.Play("idle");
            target = null;
        }
    }

    private bool isAnimOver {
        get {
            return animTime <= 0;
        }
    }

    public override void Update(float deltaTime) {
        animTime -= deltaTime;

        switch (curState) {
            case State.Die: {
                    if (isAnimOver)
                        curState = State.Revive;
                    break;
                }

            case State.Revive: {
                    if (isAnimOver) {
                        Revive();
                        _isOver = true;
                    }
                    break;
                }
        }
    }

    private void Revive() {
        target.Revive(percent);
    }
}
