/*
 * Drives an ambient map creature or plant as a timed state machine. loadLogic picks per-type
 * weights, durations, speeds and a wander range, then SetState(IDLE) starts the cycle. Each frame
 * Update counts the timer down; when it runs out, RollState draws the next state from the pool
 * allowed after the current one, weighted by state_pct, and SetState plays the matching tk2d
 * animation and resets timer and totalTime. Move states plan a straight leg from startPos to
 * endPos that updateMove interpolates. A target leg that ends on a target can switch to
 * IDLE_STATIC, and MapObj's LateUpdate rewrites z from the new y.
 */
using UnityEngine;

public class AliveMapObj : MapObj
{
    public enum ObjType
    {
        HuDie,
        LinYang,
        MiFeng,
        TuZi,
        XieZi,
        Cao01,
        CaoDesert01
    }

    /// <summary>
    /// Read only once, in loadLogic, so changing it after Start leaves the old configuration in
    /// place.
    /// </summary>
    public ObjType objType;
    /// <summary>
    /// Candidate destinations for MOVE_TO_TARGET; when the array is empty, SetState turns that
    /// state into a plain MOVE.
    /// </summary>
    public Transform[] targets;

    private tk2dSpriteAnimator anim;

    /// <summary>
    /// Weight per state, indexed by the State value (IDLE = 0 through MOVE_TO_TARGET = 4); a weight
    /// of 0 keeps RollState from picking that state.
    /// </summary>
    private float[] state_pct;
    /// <summary>
    /// Minimum (x) and maximum (y) duration in seconds per state, with the same indexing; for
    /// MOVE_TO_TARGET, y also caps the reach check in SetState.
    /// </summary>
    private Vector2[] time_range;
    /// <summary>
    /// Minimum and maximum walking speed in units per second; the maximum also times the direct leg
    /// onto a nearby target.
    /// </summary>
    private Vector2 speed_range;
    /// <summary>
    /// Half-width of the square around original_pos from which MOVE samples a steering point.
    /// </summary>
    private float range = 0f;

    /// <summary>
    /// Spawn position; MOVE always steers toward a point sampled around it, not around the current
    /// position, which keeps the wandering anchored.
    /// </summary>
    private Vector2 original_pos;

    private string anim_profix;

    /// <summary>
    /// Values 0–4 index state_pct and time_range, so inserting or reordering states shifts every
    /// configuration array.
    /// </summary>
    private enum State
    {
        NOT_INIT = -1,
        IDLE = 0,
        IDLE_2,
        IDLE_STATIC,
        MOVE,
        MOVE_TO_TARGET,
        TOTAL_NUM
    }

    /// <summary>
    /// Allowed next states for each current state. IDLE_STATIC appears in none of these pools, so
    /// it is reached only when a target leg ends on a target.
    /// </summary>
    private static State[] IDLE_STATES = { State.IDLE_2, State.MOVE, State.MOVE_TO_TARGET };
    private static State[] IDLE_2_STATES = { State.IDLE, State.MOVE, State.MOVE_TO_TARGET };
    private static State[] STATIC_STATES = { State.IDLE, State.IDLE_2, State.MOVE };
    private static State[] MOVE_STATES = { State.IDLE, State.IDLE_2 };

    private State curState;
    /// <summary>
    /// Seconds left in the current state, decremented in Update; totalTime keeps the starting value
    /// so updateMove can turn timer into a 0–1 fraction.
    /// </summary>
    private float timer;
    private float totalTime;

    /// <summary>
    /// Start and end of the current leg, set by SetState for both move states and interpolated by
    /// updateMove.
    /// </summary>
    private Vector2 startPos;
    private Vector2 endPos;

    private string ANIM_STAND;
    private string ANIM_STAND_2;
    private string ANIM_STATIC;
    private string ANIM_WALK;

    /// <summary>
    /// Added to a target's y when landing on it. It is -0.001 for HuDie and 0.001 for every other
    /// type, which changes the z that MapObj derives from y and so which side of the target the
    /// object sorts on, while staying inside the 0.02 eating tolerance.
    /// </summary>
    private float targetPosOffsetY;

    /// <summary>
    /// Cached before Start because loadLogic's first SetState plays an animation at once.
    /// </summary>
    void Awake()
    {
        anim = GetComponent<tk2dSpriteAnimator>();
    }

    protected override void Start()
    {
        base.Start();
        loadLogic();
    }

    private void loadLogic()
    {
        original_pos = new Vector2(transform.position.x, transform.position.y);
        targetPosOffsetY = 0.001f;

        if (objType == ObjType.HuDie)
        {
            anim_profix = "hudie";
            // Five entries in State order: IDLE, IDLE_2, IDLE_STATIC, MOVE, MOVE_TO_TARGET. From
            // IDLE the pool weights are 0, 10 and 10, so MOVE and MOVE_TO_TARGET are equally
            // likely.
            state_pct = new float[] { 2, 0, 4, 10, 10 };
            time_range = new Vector2[] {
                new Vector2(0.3f, 0.7f),
                new Vector2(0f, 0f),
                new Vector2(0.5f, 1.5f),
                new Vector2(0.5f, 0.9f),
                new Vector2(0.5f, 0.9f)
            };
            speed_range = new Vector2(0.1f, 0.2f);
            targetPosOffsetY = -0.001f;
            range = 1f;
        }
        else if (objType == ObjType.LinYang)
        {
            anim_profix = "linyang";
            // Only IDLE and MOVE carry weight, so from IDLE the roll always gives MOVE and from
            // MOVE it always gives IDLE.
            state_pct = new float[] { 2, 0, 0, 2f, 0 };
            time_range = new Vector2[] {
				new Vector2(1f, 5f),
				new Vector2(0f, 0f),
				new Vector2(0f, 0f),
                new Vector2(1f, 2f),
				new Vector2(0f, 0f)
			};
            speed_range = new Vector2(0.6f, 0.7f);
            range = 2f;
        }
        else if (objType == ObjType.MiFeng)
        {
            anim_profix = "mifeng";
            state_pct = new float[] { 2, 0, 0, 2f, 0 };
            time_range = new Vector2[] {
				new Vector2(0.3f, 0.7f),
				new Vector2(0f, 0f),
				new Vector2(0f, 0f),
                new Vector2(0.5f, 0.9f),
				new Vector2(0f, 0f)
			};
            speed_range = new Vector2(0.2f, 0.3f);
            range = 0.8f;
        }
        else if (objType == ObjType.TuZi)
        {
            anim_profix = "tuzi";
            // MOVE_TO_TARGET has weight 2 but IDLE_STATIC has 0, so reaching a target leads back
            // to IDLE or IDLE_2. From IDLE the chance of a target leg is 2 in 12.
            state_pct = new float[] { 2, 2, 0, 8f, 2f };
            time_range = new Vector2[] {
                new Vector2(1f, 2f),
                new Vector2(2f, 3f),
                new Vector2(0f, 0f),
                new Vector2(0.6f, 1.2f),
                new Vector2(0.8f, 1.4f)
			};
            speed_range = new Vector2(0.4f, 0.5f);
            range = 1.5f;
        }
        else if (objType == ObjType.XieZi)
        {
            anim_profix = "xiezi";
            state_pct = new float[] { 2, 0, 0, 2, 0 };
            time_range = new Vector2[] {
                new Vector2(0.7f, 1.2f),
                new Vector2(0f, 0f),
                new Vector2(0f, 0f),
                new Vector2(0.5f, 0.7f),
                new Vector2(0f, 0f)
            }; ;
            speed_range = new Vector2(0.18f, 0.2f);
            range = 1f;
        }
        else if (objType == ObjType.Cao01)
        {
            anim_profix = "cao_01";
            // Zero move weights keep this type in place, swapping between IDLE and IDLE_2.
            state_pct = new float[] { 2, 2, 0, 0, 0 };
            time_range = new Vector2[] {
                new Vector2(1f, 4f),
                new Vector2(3f, 6f),
                new Vector2(0f, 0f),
                new Vector2(0f, 0f),
                new Vector2(0f, 0f)
            }; ;
            speed_range = new Vector2(0.18f, 0.2f);
            range = 1f;
        }
        else if (objType == ObjType.CaoDesert01)
        {
            anim_profix = "desert_cao_01";
            state_pct = new float[] { 2, 2, 0, 0, 0 };
            time_range = new Vector2[] {
                new Vector2(1f, 4f),
                new Vector2(3f, 6f),
                new Vector2(0f, 0f),
                new Vector2(0f, 0f),
                new Vector2(0f, 0f)
            }; ;
            speed_range = new Vector2(0.18f, 0.2f);
            range = 1f;
        }

        // Clip names are the prefix plus a fixed suffix, e.g. "tuzi" gives "tuzi_stand" and
        // "tuzi_walk".
        ANIM_STAND = string.Format("{0}_stand", anim_profix);
        ANIM_STAND_2 = string.Format("{0}_stand_2", anim_profix);
        ANIM_STATIC = string.Format("{0}_static", anim_profix);
        ANIM_WALK = string.Format("{0}_walk", anim_profix);

        SetState(State.IDLE);
    }

    private void SetState(State state)
    {
        // The fallback happens before the index is read, so it also uses MOVE's time range.
        if(state == State.MOVE_TO_TARGET && targets.Length <= 0)
        {
            state = State.MOVE;
        }

        curState = state;

        int index = (int)state;
        Vector2 timeRangeConfig = time_range[index];
        // Random.Range with floats returns a value from x to y inclusive; a (0,0) range gives a
        // state that ends on the next frame.
        float newTime = Random.Range(timeRangeConfig.x, timeRangeConfig.y);

        switch( state )
        {
            case State.IDLE:
                anim.Play(ANIM_STAND);
                totalTime = timer = newTime;
                break;

            case State.IDLE_2:
                anim.Play(ANIM_STAND_2);
                totalTime = timer = newTime;
                break;

            case State.IDLE_STATIC:
                anim.Play(ANIM_STATIC);
                totalTime = timer = newTime;
                break;

            case State.MOVE:
                {
                    anim.Play(ANIM_WALK);
                    // Only the direction to this point is used. The farther the object has drifted
                    // outside the square, the more every sampled point lies back toward home.
                    float targetX = Random.Range(original_pos.x - range, original_pos.x + range);
                    float targetY = Random.Range(original_pos.y - range, original_pos.y + range);

                    startPos = new Vector2(transform.position.x, transform.position.y);
                    Vector2 target = new Vector2(targetX, targetY);
                    Vector2 direction = (target - startPos).normalized;
                    float speed = Random.Range(speed_range.x, speed_range.y);
                    // Leg length is speed × duration, independent of the sampled point. For
                    // example, HuDie at 0.15 units per second for 0.7 s moves 0.105.
                    endPos = direction * speed * newTime + startPos;

                    totalTime = timer = newTime;
                }
                break;

            case State.MOVE_TO_TARGET:
                {
                    anim.Play(ANIM_WALK);

                    Transform targetToEat = null;
                    float minDist = float.MaxValue;

                    // Picks the nearest target by 2D distance; the strict < keeps the first of
                    // equally near targets.
                    for(int i = 0; i < targets.Length; i++)
                    {
                        Transform trans = targets[i];
                        Vector2 diff = new Vector2(trans.position.x - transform.position.x, trans.position.y - transform.position.y);
                        float dist = diff.magnitude;
                        if(dist < minDist)
                        {
                            targetToEat = trans;
                            minDist = dist;
                        }
                    }

                    // Longest distance one leg can cover, the longest duration times the top
                    // speed. For TuZi this is 1.4 × 0.5 = 0.7.
                    float maxSpeedOfEatMove = timeRangeConfig.y * speed_range.y;

                    startPos = new Vector2(transform.position.x, transform.position.y);

                    // In reach, the leg lands on the target (plus offset) at top speed, so the
                    // duration is distance / speed_range.y; for example, 0.35 away at 0.5 takes
                    // 0.7 s.
                    if (minDist <= maxSpeedOfEatMove)
                    {
                        endPos = new Vector2(targetToEat.position.x, targetToEat.position.y + targetPosOffsetY);
                        float eatTime = (endPos - startPos).magnitude / speed_range.y;
                        totalTime = eatTime;
                    }
                    else
                    {
                        // Out of reach, the object takes a normal-length leg straight toward the
                        // target; a later MOVE_TO_TARGET leg repeats the reach check.
                        float speed = Random.Range(speed_range.x, speed_range.y);
                        Vector2 diff2Target = new Vector2(targetToEat.position.x - transform.position.x, targetToEat.position.y - transform.position.y);
                        Vector2 direction = diff2Target.normalized;

                        endPos = direction * speed * newTime + startPos;

                        totalTime = newTime;

                    }

                    timer = totalTime;
                }
                break;
        }

        if (curState == State.MOVE || curState == State.MOVE_TO_TARGET)
        {
            // Moving left keeps the unflipped scale; moving right, or purely vertically, mirrors
            // the sprite on x.
            float direction = (endPos.x < startPos.x) ? 1 : -1;
            faceDirection = direction;
        }
    }

    private void Update()
    {
        // The timer is decremented before dispatch; NOT_INIT and TOTAL_NUM have no case, so they
        // do nothing.
        timer -= Time.deltaTime;
        switch (curState)
        {
            case State.IDLE:
                updateIdle();
                break;

            case State.IDLE_2:
                updateIdle2();
                break;

            case State.IDLE_STATIC:
                updateIdleStatic();
                break;

            case State.MOVE:
                updateMove();
                break;

            case State.MOVE_TO_TARGET:
                updateMove();
                break;
        }
    }

    /// <summary>
    /// The three idle handlers differ only in the pool they roll from, and none of them moves the
    /// object.
    /// </summary>
    private void updateIdle()
    {
        if(timer <= 0)
        {
            State state = RollState(IDLE_STATES);
            SetState(state);
        }
    }

    private void updateIdle2()
    {
        if (timer <= 0)
        {
            State state = RollState(IDLE_2_STATES);
            SetState(state);
        }
    }

    private void updateIdleStatic()
    {
        if (timer <= 0)
        {
            State state = RollState(STATIC_STATES);
            SetState(state);
        }
    }

    private void updateMove()
    {
        // timer/totalTime falls from 1 to 0, so with endPos as the first argument the position
        // runs from startPos to endPos; 0.25 s left of 1 s puts it 75% of the way. Lerp clamps, so
        // a negative timer holds endPos. Assigning a Vector2 zeroes z, and MapObj's LateUpdate
        // restores z from y.
        Vector2 curP = Vector2.Lerp(endPos, startPos, timer/totalTime);
        transform.position = curP;

        if (timer <= 0)
        {
            bool isEating = false;
            // A target counts as reached when it is within 0.02 on each axis, a square test rather
            // than a distance test.
            if(curState == State.MOVE_TO_TARGET && targets != null && targets.Length > 0)
            {
                for (int i = 0; i < targets.Length; i++)
                {
                    Transform trans = targets[i];
                    float diffX = Mathf.Abs(trans.position.x - curP.x);
                    if (diffX > 0.02f)
                        continue;
                    float diffY = Mathf.Abs(trans.position.y - curP.y);
                    if (diffY > 0.02f)
                        continue;

                    isEating = true;
                    break;
                }
            }

            // IDLE_STATIC is used only when the type gives it weight; otherwise the leg ends like
            // a plain MOVE.
            if(isEating && state_pct[2] > 0)
            {
                SetState(State.IDLE_STATIC);
            }
            else
            {
                State state = RollState(MOVE_STATES);
                SetState(state);
            }
        }
    }

    /// <summary>
    /// Weighted pick: sums the pool's weights, draws rnd in [0, total] and subtracts weights in
    /// pool order until rnd is at or below 0. HuDie from IDLE has weights 0, 10, 10: rnd 7 gives
    /// MOVE (7 - 10 = -3), and rnd 15 gives MOVE_TO_TARGET (15 - 10 = 5, then 5 - 10 = -5).
    /// </summary>
    private State RollState(State[] statePool)
    {
        // An empty pool gives IDLE; a single-entry pool is returned without looking at weights.
        if (statePool.Length == 0)
            return State.IDLE;

        if (statePool.Length == 1)
            return statePool[0];

        float total = 0;
        foreach (State state in statePool)
        {
            total += state_pct[(int)state];
        }

        float rnd = Random.Range(0, total);

        foreach (State state in statePool)
        {
            float pct = state_pct[(int)state];
            // Without this skip, rnd 0 would immediately return a leading zero-weight state.
            if (pct <= 0)
                continue;

            rnd -= state_pct[(int)state];
            if (rnd <= 0)
                return state;
        }

        // Reached when every weight is 0, so the first entry is returned whatever its weight.
        return statePool[0];
    }

    /// <summary>
    /// Reads the sprite's x scale. Setting any negative value mirrors it to -1, and anything else
    /// restores 1, so only the sign matters.
    /// </summary>
    private float faceDirection
    {
        get
        {
            return anim.Sprite.scale.x;
        }
        set
        {
            anim.Sprite.scale = (value < 0) ? new Vector3(-1f, 1f, 1f) : Vector3.one;
        }
    }
}
