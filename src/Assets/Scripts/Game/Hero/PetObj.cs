/*
 * Pooled pet sprite that plays one animation at a given position and facing, then returns itself
 * to GameObjectPool. Init takes an instance from the pool, loads the animation library, starts the
 * clip and sets a lifetime, which is either the given time or the clip's length. Update counts
 * that lifetime down, or, after Die, fades the sprite and shadow alpha over DIE_TIME. Both paths
 * end in DestroyObject, which deactivates and recycles the object.
 */
using UnityEngine;

public class PetObj : Entity {
    public enum State
    {
        normal,
        dead,
    }
    protected float deadTimer;
    private float total_time;
    protected float timer;
    private const float DIE_TIME = 1;
    private State _state;
    protected Vector3 offset;
    private tk2dSprite sprShadow;

    void SetState(State state)
    {
        _state = state;
        if(state == State.dead)
        {
            // Entering the dead state starts the fade; Update then ignores the play timer.
            deadTimer = DIE_TIME;
        }
    }

    public void Die()
    {
        SetState(State.dead);
        
    }

    protected override void Awake()
    {
        base.Awake();
        if(anim != null)
        {
            anim = GetComponent<tk2dSpriteAnimator>();
        }
        if(sprite != null)
        {
            sprite = GetComponent<tk2dSprite>();
        }
        Transform shadow = transform.GetChild(0);
        if(shadow != null)
        {
            sprShadow = shadow.GetComponent<tk2dSprite>();
        }
    }

    protected static PetObj Obtain()
    {
        // The object spawns far off at (1000, 1000) under DFE's transform until _initPos moves it.
        PetObj obj = GameObjectPool.Instantiate<PetObj>("Prefabs/PetObj", DFE.instance.transform, new Vector3(1000, 1000));
        obj.sprite.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        obj.faceDirection = 1;
        obj.autoSyncPos = true;
        obj.transform.localRotation = Quaternion.Euler(Vector3.zero);

        return obj;
    }
    
    public static PetObj Init(string libName, string anim, bool isLeft, float x, float y, float z, string shadowName, float time = -1)
    {
        PetObj obj = Obtain();
        obj.gameObject.SetActive(true);
        obj.SetState(State.normal);
        obj._initAnim(libName, anim, time);
        obj._initPos(x, y, z, Vector3.zero);
        obj._initDirection(isLeft);

        if(obj.sprShadow != null)
        {
            // Offsetting by -z keeps the shadow at ground level while the pet is raised by z.
            obj.sprShadow.transform.localPosition = new Vector3(0, -z, 0.1f);
            obj.sprShadow.color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
            obj.sprShadow.SetSprite(shadowName);
        }
        return obj;
    }

    private void _initDirection(bool isLeft)
    {
        faceDirection = isLeft ? -1 : 1;
    }

    private void _initAnim(string libName, string anim, float time)
    {
        AnimationLibrary.LoadAnimationLibrary(libName, new AnimationLibrary.tk2dSpriteAnimationDelegate(OnAnimLoaded));
        this.scale = 1.0f;
        this.isOver = false;
        this.isGround = false;
        this.faceDirection = faceDirection;
        this.anim.StopAndResetFrame();
        this.anim.PlayFrom(anim, 0);
        // A negative time uses the clip length; for example 12 frames at 8 fps gives 1.5s. A time
        // of 0 leaves timer at 0, so Update never ends the pet on its own.
        timer = time < 0 ? (this.anim.CurrentClip.frames.Length / this.anim.CurrentClip.fps) : time;
    }

    private void OnAnimLoaded(tk2dSpriteAnimation lib) {
        this.anim.Library = lib;
    }

    private void _initPos(float x, float y, float z, Vector3 offset)
    {
        this.offset = offset;
        this.x = x;
        this.y = y;
        this.z = z;
    }

    void Update () {
        if (_state == State.dead)
        {
            deadTimer -= Time.deltaTime;
            // Alpha falls linearly, so 0.25s left gives 0.25. The shadow is dereferenced here
            // without a null check.
            sprite.color = new Color(0.0f, 0.0f, 0.0f, deadTimer / DIE_TIME);
            sprShadow.color = new Color(0.0f, 0.0f, 0.0f, deadTimer / DIE_TIME);
            if (deadTimer <= 0)
            {
                DestroyObject();
            }
        }
        else if (timer > 0)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                DestroyObject();
            }
        }
        updatePostion();
	}
    /// <summary>
    /// The empty override stops the base LateUpdate from running; position is synced in Update
    /// through updatePostion instead.
    /// </summary>
    protected override void LateUpdate()
    {
        
    }
    void updatePostion()
    {
        if (autoSyncPos)
        {
            SetPosition();
        }
    }

    public void DestroyObject()
    {
        // Clearing the timer and offset means a recycled instance starts clean on its next Init.
        timer = 0;
        offset = Vector3.zero;
        gameObject.SetActive(false);
        GameObjectPool.Recycle(gameObject, "Prefabs/PetObj");
    }
}
