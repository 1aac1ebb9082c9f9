/*
 * Runs a troop's multi-strike jump skill as a sub-state machine driven by Update. It searches the
 * enemy team for the most crowded spot, takes off, flies there, lands and strikes, and repeats
 * until its strikes are used up; then it jumps back to where it started. SetSubState holds each
 * sub-state's entry actions, while Update counts down animation time and picks the next step. The
 * cluster search uses static grid buffers shared by every instance, and each strike builds an
 * Attack whose finishing step pushes nearby enemies away through PushedState.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 加夕尔 主动技能
/// 首先会自动锁定一个位置（附近敌人最密集的地方）
/// 跳到对应位置
/// 如果有可攻击对象才进行攻击，没有的话 播无目标动画后结束
/// 攻击时推开所有靠近的对象
/// 达到攻击次数后回到原位结束，否则重复以上过程。
/// </summary>
public class JumpAttackState : StateBase {
    /// <summary>
    /// NotInit is only the value set by Init; the run itself starts at SearchTarget, which Enter
    /// switches to.
    /// </summary>
    private enum SubState : int { NotInit, SearchTarget, TakeOff, Air, Land, Attack, NoTarget }
    private SubState state = SubState.NotInit;

    //AWAKE
    private Troop selfTroop;
    /// <summary>
    /// Square of side 2 × info.range centered on the troop's _x/_y at Init time. It is not moved
    /// afterwards, so only enemies near the starting point can be picked.
    /// </summary>
    private Rect detectionRange;
    /// <summary>
    /// attackTimes counts the remaining strikes and drops by one on entering Attack. times keeps
    /// the starting count, so when the two are equal no strike has happened yet.
    /// </summary>
    private int attackTimes;
    private int times;
    private float damage;
    private float atkRange;
	/// <summary>
	/// Fixed-point copies of area and speed, compared against the troops' _fixedX/_fixedY; atkRange
	/// stays in float units for the damage checker and the push distance.
	/// </summary>
	private int atkRangeFixed;
	private int speedFixed;

    //Search Target
    private Troop targetTroop;
    private Vector2 targetPos;
    /// <summary>
    /// Fixed-point start position, used as the jump destination once all strikes are done.
    /// </summary>
    private Vector2 originalPos;
    private bool hasTarget = false;

    //Air
    private AnimObj shadow;

    //Attack
    private ParticleVector lightningParticle;

    //Others
    private float animTime; //动画时间
    private bool _untargetable = false;
    private bool _invincible = false;
    /// <summary>
    /// The setter calls UntargetableIn or UntargetableOut only when the value actually changes, so
    /// those calls stay paired. Init writes the backing fields directly to reset them without
    /// calling Out.
    /// </summary>
    private bool untargetable
    {
        get { return _untargetable; }
        set
        {
            if(_untargetable != value)
            {
                if (value)
                    selfTroop.UntargetableIn();
                else
                    selfTroop.UntargetableOut();
                _untargetable = value;
            }
        }
    }

    private bool invincible
    {
        get { return _invincible; }
        set
        {
            if(_invincible != value)
            {
                if (value)
                    selfTroop.InvincibleIn();
                else
                    selfTroop.InvincibleOut();
                _invincible = value;
            }
        }
    }

	/// <summary>
	/// Must run before Enter. skillLV is 1-based: evo_real_param[skillLV - 1], truncated to int, is
	/// the number of strikes.
	/// </summary>
	public void Init(Troop self, ActiveSkillInfo info, int skillLV)
	{
		_priority = 10;
		_isOver = false;
		selfTroop = self;
		_untargetable = false;
        _invincible = false;

		state = SubState.NotInit;

		// Awake
		originalPos = new Vector2(self._fixedX, self._fixedY);

		float range = (float)info.range;
		detectionRange = new Rect(self._x - range, self._y - range, range * 2, range * 2);
		attackTimes = (int)((float)info.evo_real_param[skillLV - 1]);
		times = attackTimes;

		targetPos = Vector2.zero;
		hasTarget = false;

        // RealValue for this level rounded down, e.g. 123.7 becomes 123.
        damage = Mathf.FloorToInt( ActiveSkillInfo.RealValue((float) info.damage, (float) info.damage_add, skillLV) );
        atkRange = (float)info.area;
		atkRangeFixed = MyUtils.FloatToFixed((float)info.area);
        speedFixed = MyUtils.FloatToFixed((float)info.speed);
	}

	public override void Enter()
	{
		// Both flags are raised before the first search. SetSubState(SearchTarget) runs the search
		// at once, so Update already sees its result on the first frame.
		invincible = true;
		untargetable = true;

		// First state
        SetSubState(SubState.SearchTarget);
        selfTroop.SetAutoMove(false);

        // Create shadow

        // find team
        string shadowPrefabName = selfTroop.isLeft ? "red" : "blue";
        shadow = AnimObj.Init("Shadow", shadowPrefabName, 0, 0, 0, 0);
        shadow.gameObject.SetActive(false);
		shadow.scale = 2f;
        shadow.faceDirection = 1;
        shadow.isGround = true;
	}

	/// <summary>
	/// Undoes what Enter and the sub-states changed: it clears isOver set during Air and returns
	/// the shadow to the pool. It also resets both flags through their setters, turns auto-move
	/// back on and releases the skill camera for this player.
	/// </summary>
	public override void Leave()
	{
		if (selfTroop != null)
		{
			selfTroop.isOver = false;
		}

		if (shadow != null)
		{
            GameObjectPool.Recycle(shadow.gameObject, "Prefabs/AnimObj");
			shadow = null;
		}

		if (lightningParticle != null)
		{
			lightningParticle.Stop();
            Object.DestroyImmediate(lightningParticle.gameObject);
			lightningParticle = null;
		}

        // reset
        invincible = false;
        untargetable = false;
        selfTroop.SetAutoMove(true);
        GameCamera.instance.SkillUnlockCamera((int)selfTroop.playerID);
	}

    protected override void Reset()
    {
        base.Reset();
        selfTroop = null;
        targetTroop = null;
    }

    /// <summary>
    /// Returns early when the state is unchanged, so entry actions never run twice in a row.
    /// Leaving Air restores the halo hidden on entry, and then the new state's entry actions run.
    /// </summary>
    private void SetSubState(SubState newState)
    {
        if (state == newState)
            return;

        switch(state)
        {
            case SubState.Air:
            {
                selfTroop.ShowHalo();
                break;
            }
        }

        state = newState;
        switch (state)
        {
            case SubState.TakeOff:
                {
                    untargetable = true;

                    selfTroop.play("takeOff");
                    // Each animated sub-state stores its clip length, frame count divided by
                    // ClipFps, and Update counts it down; isAnimOver is true once it reaches zero
                    // or below.
                    animTime = selfTroop.anim.CurrentClip.frames.Length / selfTroop.anim.ClipFps;

                    SoundManager.PlaySFX("Sounds/sfx/skill_1010_effect_1");
					
                    break;
                }

            case SubState.Air:
                {
                    // Ghost depth restarts at -10 for every jump, and _updateJump raises it by 0.1
                    // for each ghost.
                    _shadowBaseZ = -10f;
                    selfTroop.HideHalo();
                    shadow.gameObject.SetActive(true);
                    _jumpStartPos = new Vector2(selfTroop.transform.position.x, selfTroop.transform.position.y);

                    _shadowTimer = 0f;

                    selfTroop.play("air");
                    // The troop's isOver stays set during the flight and is cleared on Land and in
                    // Leave.
                    selfTroop.isOver = true;
                    break;
                }

            case SubState.Land:
                {
                    shadow.gameObject.SetActive(false);

                    // With targetTroop cleared, a later jump aims at targetPos, which is how the
                    // return jump to originalPos works.
                    targetTroop = null;
                    untargetable = false;

                    selfTroop.play("land");
                    animTime = selfTroop.anim.CurrentClip.frames.Length / selfTroop.anim.ClipFps;

                    selfTroop.isOver = false;

                    break;
                }

            case SubState.Attack:
                {
                    // Decremented on entry, so with 3 strikes the following searches see 2, 1 and
                    // then 0; at 0 the search is skipped and the skill heads home.
                    attackTimes--;

					// Countdown for this strike: the particle plays as it crosses 0.33, the sound
					// at 0.12 and the damage at 0.
					_attackTimer = 0.65f;

                    selfTroop.play("skill");
                    animTime = selfTroop.anim.CurrentClip.frames.Length / selfTroop.anim.ClipFps;


                    break;
                }

            case SubState.SearchTarget:
                {
                    // hasTarget is cleared first. When no strikes remain or the search finds
                    // nothing, it stays false, and Update then chooses between NoTarget and the
                    // return jump.
                    hasTarget = false;
                    if (attackTimes > 0)
                    {
                        List<Troop> pool = selfTroop.isLeft ? DFE.instance.teamB : DFE.instance.teamA;
                        _findTargetPos(pool);
                    }
                    break;
                }

            case SubState.NoTarget:
                {
                    selfTroop.play("noTarget");
                    animTime = selfTroop.anim.CurrentClip.frames.Length / selfTroop.anim.ClipFps;
                    break;
                }
        }
    }

    private bool isAnimOver
    {
        get
        {
            return animTime <= 0;
        }
    }

    // 每帧
    public override void Update(float deltaTime)
    {
        // The locked troop is rechecked only during takeoff and flight, so a death mid-jump can
        // redirect the jump.
        if(state == SubState.Air || state == SubState.TakeOff)
            RecheckTarget();

        switch (state)
        {
            case SubState.TakeOff:
                {
                    animTime -= deltaTime;

                    if (isAnimOver)
                    {
                        // 从起跳到在空中 没有动画
                        SetSubState(SubState.Air);
                    }
                    break;
                }
            case SubState.Air:
                {
                    _updateJump(deltaTime);

                    break;
                }
            case SubState.Land:
                {
                    animTime -= deltaTime;

                    if (isAnimOver)
                    {
                        if (hasTarget)
                        {
                            SetSubState(SubState.Attack);
                        }
                        else // 落地时已找不到敌人 结束技能
                        {
                            // Landing without a target ends the skill, which is also how the
                            // return jump finishes; the facing is set by team.
                            selfTroop.faceDirection = selfTroop.isLeft ? -1 : 1;
                            _isOver = true;
                        }
                    }

                    break;
                }
            case SubState.Attack:
                {
                    animTime -= deltaTime;
					_updateAttack(deltaTime);
                    break;
                }

            case SubState.NoTarget: // 一次都没攻击的话 播无目标动画
                {
                    animTime -= deltaTime;

                    if (isAnimOver)
                    {
                        // 无法从State里取代Team的状态, 先结束技能
                        untargetable = false;
                        invincible = false;
                        _isOver = true;
                    }
                    break;
                }
            case SubState.SearchTarget:
                {
                    if (hasTarget)
                    {
                        SetSubState(SubState.TakeOff);
                    }
                    else
                    {
                        // Equality means no strike has happened, so the no-target animation plays
                        // instead of a return jump. Otherwise the troop flies back to originalPos
                        // with hasTarget false and ends on landing.
                        if (times == attackTimes)
                            SetSubState(SubState.NoTarget);
                        else
                        {
                            // 回原位
                            targetPos = originalPos;
                            SetSubState(SubState.TakeOff);

                            // 结束后回归原位再把lightnintParticle销毁
                            if (lightningParticle != null)
                            {
                                AutoDestroy auto = lightningParticle.gameObject.AddComponent<AutoDestroy>();
                                auto.destroyTime = 2f;
                            }
                        }
                    }
                    break;
                }
        }
        


        // The camera follows the troop every frame, whatever the sub-state.
        GameCamera.instance.SkillLookAt((int)selfTroop.playerID, selfTroop.transform.localPosition, 0.2f);
    }

    /// <summary>
    /// Reruns the search when the locked troop has died. The search replaces targetTroop and
    /// targetPos when it finds a troop and otherwise leaves them as they were.
    /// </summary>
    private void RecheckTarget()
    {
        if (!hasTarget)
            return;

        if (targetTroop == null)
            return;

        //   从目标对象死亡的话 再次find target
        if(!targetTroop.isAlive)
        {
            List<Troop> pool = selfTroop.isLeft ? DFE.instance.teamB : DFE.instance.teamA;
            _findTargetPos(pool);

            if(!hasTarget)
            {
                targetTroop = null;
                    
                targetPos = new Vector2(targetPos.x, targetPos.y);
                hasTarget = true;
            }
        }
    }

    private float _shadowTimer;
    private Vector2 _jumpStartPos;
    private float _shadowBaseZ;
    private const float SHADOW_INTERVAL = 0.18f;
    /// <summary>
    /// Moves the troop by one fixed-size step per frame, toward the locked troop's current fixed
    /// position or, when none is locked, toward targetPos.
    /// </summary>
    private void _updateJump(float deltaTime)
    {
        Vector2 target = targetPos;
        if (targetTroop != null)
        {
            target = new Vector2(targetTroop._fixedX, targetTroop._fixedY);
        }

		Vector2 selfPos = new Vector2(selfTroop._fixedX, selfTroop._fixedY);
        Vector2 forceVec = new Vector2(target.x, target.y) - selfPos;

        // Step length in fixed units, rounded up; e.g. speedFixed 60000 and deltaTime 1/60 give
        // 1000 per frame.
        int distance = Mathf.CeilToInt(speedFixed * deltaTime);
        float magnitude = forceVec.magnitude;
        // Facing -1 means right and 1 means left.
        if(forceVec.x > 0)
            selfTroop.faceDirection = -1;     //right
        else
            selfTroop.faceDirection = 1;      //left

        // A remaining distance shorter than one step snaps the troop onto the target and lands it.
        // E.g. 800 left with a 1000 step lands this frame, while 1200 left moves 1000 and leaves
        // 200.
        if (magnitude < distance)
        {
            selfTroop.fixedX = (int)target.x;
            selfTroop.fixedY = (int)target.y;
            selfTroop.z = 0f;

            SetSubState(SubState.Land);
        }
        else
        {
            selfPos += forceVec.normalized * distance;

            selfTroop.fixedX = Mathf.CeilToInt(selfPos.x);
            selfTroop.fixedY = Mathf.CeilToInt(selfPos.y);
            selfTroop.z = 0f;
        }
		selfTroop.SetPosition();

        _shadowTimer += deltaTime;

        // Subtracting the interval keeps the leftover time, so ghosts average one per 0.18 s even
        // with uneven frames. The state check skips the ghost on the frame the troop lands.
        if (_shadowTimer >= SHADOW_INTERVAL)
        {
            _shadowTimer -= SHADOW_INTERVAL;

            if (state == SubState.Air)
            {
                _shadowBaseZ += 0.1f;
                AnimObj ghost = AnimObj.Init("Caesar", "air", selfTroop._x, selfTroop._y - _shadowBaseZ, selfTroop.z + _shadowBaseZ, 0.6f);
                ghost.InitGhostShadow(1f, selfTroop.faceDirection, 0.6f, 1f);
                ghost.isOver = true;
            }
        }

        // 阴影走
        if(shadow != null)
        {
            shadow.x = selfTroop._x;
            shadow.y = selfTroop._y;
            shadow.z = selfTroop.z;
        }
    }

	private float _attackTimer;
	/// <summary>
	/// Runs the strike countdown while _attackTimer is above zero, and moves on to the next search
	/// once the skill animation ends.
	/// </summary>
	private void _updateAttack(float deltaTime)
	{
		if (_attackTimer > 0)
		{
			_attackTimer -= deltaTime;

			// True only on the frame whose step crosses the threshold: e.g. 0.34 before and 0.324
			// after pass both tests, and the next frame does not.
			if (_attackTimer + deltaTime > 0.33f && _attackTimer < 0.33f)
			{
				GameObject particleObj = GameObjectPool.Instantiate("Particles/roar_test_lv3", DFE.instance.transform, selfTroop.transform.position);

				ParticleVector particle = particleObj.GetComponent<ParticleVector>();
				if (particle != null)
					particle.Play();
			}


            //这里的delta时间，不是每帧实际记录的时间，但估计是60顿，用以判断是否满足条件的
            if (_attackTimer + deltaTime > 0.12f && _attackTimer < 0.12f)
            {
                SoundManager.PlaySFX("Sounds/sfx/skill_1010_effect_2");
            }


            // Reached only once, because afterwards the timer is no longer positive and the whole
            // block is skipped.
            if (_attackTimer <= 0)
			{
				_doAttack();
                GameCamera.instance.InitShake(0.3f, new Vector3(0.02f, 0.02f, 0f), 0.015f);
			}
		}

		if (isAnimOver)
			SetSubState(SubState.SearchTarget);
	}

	/// <summary>
	/// Builds an Attack at the troop's position with one step: a 0.3 s line path in the team's
	/// direction and a CircleBlowUp check of radius atkRange. _pushOthers runs when that step
	/// finishes.
	/// </summary>
	private void _doAttack()
	{
		Attack atk = Attack.InitEmpty(string.Empty, selfTroop, damage, true);
		atk.z = selfTroop.z;

		atk.x = selfTroop._x;
		atk.y = selfTroop._y;

		Vector3 direction = selfTroop.isLeft ? Vector3.right : Vector3.left;

		// Left-side troops hit TargetType.Enemy, and the other side hits TargetType.Hero.
		DamageChecker.TargetType targetType = selfTroop.isLeft ? DamageChecker.TargetType.Enemy : DamageChecker.TargetType.Hero;

		// Dealing Damage
		AttackStep dealingDamageStep = AttackStep.Obtain(string.Empty, "VFX");
		float attackTime = 0.3f;
		dealingDamageStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, direction, 0f, AttackPath.EndCondition.Time, GlobalConfig.FloatList(attackTime));
		dealingDamageStep.checker = DamageChecker.Obtain(targetType, null, damage, false, DamageChecker.Type.CircleBlowUp, GlobalConfig.FloatList(0, atkRange, 0, attackTime, 0));
		dealingDamageStep.onFinishStep = _pushOthers;
		atk.attackStep.Add(dealingDamageStep);
	}

	/// <summary>
	/// Pushes each opposing troop whose fixed position lies within atkRangeFixed away from this
	/// troop. The push distance falls linearly from atkRange at the center to zero at the edge.
	/// </summary>
	private void _pushOthers(Attack atk)
	{
		int range2 = atkRangeFixed * atkRangeFixed;

		List<Troop> pool = selfTroop.isLeft ? DFE.instance.teamB : DFE.instance.teamA;

		foreach(Troop t in pool)
		{
			int diffX = selfTroop._fixedX - t._fixedX;
			int diffY = selfTroop._fixedY - t._fixedY;

			if(diffX * diffX + diffY * diffY <= range2)
			{
				Vector2 forceDir = new Vector2(t._fixedX - selfTroop._fixedX, t._fixedY - selfTroop._fixedY);
				float length = forceDir.magnitude;

				// e.g. atkRangeFixed 2000 and a troop 500 away give 0.75, so with atkRange 20 that
				// troop is pushed 15 over 0.15 s.
				float decayPercent = 1 - length / atkRangeFixed;

				// Reuses a pooled PushedState when one is available, otherwise creates one.
				PushedState pushedState = StateBase.Obtain(typeof(PushedState)) as PushedState;

				if (pushedState == null)
					pushedState = new PushedState();

				// A troop on exactly the same point has no direction to normalize, so it is pushed
				// along the team's direction instead.
				if (Mathf.Abs(length) < float.Epsilon)
					forceDir = (selfTroop.isLeft ? Vector2.right : Vector2.left);


				pushedState.Init(t, forceDir, atkRange * decayPercent * 1f, 0.15f);
				t.SwitchState(pushedState);
			}
		}
	}

    /// <summary>
    /// The grid buffers are static and shared by every instance. They are rebuilt only when a
    /// different attack range comes in, and s_lastRange records which range they were built for.
    /// </summary>
    private static int s_lastRange = 0;
    private static int s_numInX = 0;
    private static int s_numInY = 0;
    private static byte[] s_counts = null;
    private static Dictionary<int, List<Troop>> s_troopDic = new Dictionary<int, List<Troop>>();

    /// <summary>
    /// The field is 640 × 100 by 320 × 100 fixed units centered on the origin, and adding the half
    /// sizes turns fixed coordinates into grid positions from zero up.
    /// </summary>
    private const int TOTAL_WIDTH = 640 * 100;
    private const int TOTAL_HEIGHT = 320 * 100;
    private const int HALF_WIDTH = TOTAL_WIDTH / 2;
    private const int HALF_HEIGHT = TOTAL_HEIGHT / 2;
	// 找到方圆范围内最多兵的位置
	private void _findTargetPos(List<Troop> pool)
	{
        // Finds the grid cell with the most eligible enemies around it, then the troop there with
        // the most neighbours within atkRangeFixed. On success it sets targetTroop, targetPos and
        // hasTarget; on an early return it leaves them untouched.
        if (pool == null)
        {
            return;
        }

        int gridRange = s_lastRange / 2;
        if(s_lastRange != atkRangeFixed)
        {
            // Cells are half the attack radius wide: atkRangeFixed 2000 gives 1000, a 64 × 32 grid
            // and 2048 counters. atkRangeFixed must be at least 2, or gridRange is zero and the
            // integer divisions throw.
            gridRange = atkRangeFixed / 2;
            s_numInX = TOTAL_WIDTH / gridRange;
            s_numInY = TOTAL_HEIGHT / gridRange;
            s_counts = new byte[s_numInX * s_numInY];
            s_lastRange = atkRangeFixed;
        }

        System.Array.Clear(s_counts, 0, s_counts.Length);

        int minX = int.MaxValue, maxX = int.MinValue, minY = int.MaxValue, maxY = int.MinValue;


        foreach (Troop it in pool)
        {
            // Bosses, dead and untargetable troops, and troops outside detectionRange are skipped.
            if (it.isBoss || !it.isAlive || it.untargetable)
            {
                continue;
            }

            if (!detectionRange.Contains(new Vector2(it._x, it._y)))
            {
                continue;
            }

            // e.g. fixed (1500, -2500) with gridRange 1000 gives x 33, y 13 and key 13 × 64 + 33 =
            // 865.
            int x = (it._fixedX + HALF_WIDTH) / gridRange;
            int y = (it._fixedY + HALF_HEIGHT) / gridRange;

            int key = y * s_numInX + x;

            List<Troop> list = _getPosList(key);

            ++s_counts[key];
            list.Add(it);

            // The bounding box of occupied cells limits the scoring loop. It keeps its starting
            // values when no troop qualified, and the next check stops the search on that.
            minX = x < minX ? x : minX;
            maxX = x > maxX ? x : maxX;
            minY = y < minY ? y : minY;
            maxY = y > maxY ? y : maxY;
        }

        if (minX == int.MaxValue)
        {
            return;
        }

        int maxIndex = 0;
        int maxNum = 0;

        for (int i = minX; i <= maxX; ++i)
        {
            for (int j = minY; j <= maxY; ++j)
            {
                int index = j * s_numInX + i;
                if (s_counts[index] == 0)
                    continue;
                int num = 0;
                // Score is twice the cell's own count plus the cells left, right, above and below;
                // e.g. 2 here, 1 left and 3 above give 8. Only a strictly higher score replaces
                // the best, so the first cell found wins ties.
                num = s_counts[index - 1] + s_counts[index] * 2 + s_counts[index + 1]
                    + s_counts[index + s_numInX] + s_counts[index - s_numInX];

                if (num > maxNum)
                {
                    maxIndex = index;
                    maxNum = num;
                }
            }
        }

        // The best cell and its eight neighbours, whose troop lists are scanned when counting
        // neighbours.
        int[] indexs = new int[]{maxIndex - 1, maxIndex, maxIndex + 1,
            maxIndex + s_numInX - 1, maxIndex + s_numInX, maxIndex + s_numInX + 1,
            maxIndex - s_numInX - 1, maxIndex - s_numInX, maxIndex - s_numInX + 1};

        List<Troop> targets = _getPosList(maxIndex);

        targetTroop = null;
        int maxCount = int.MinValue;

        int atkRangeFixed2 = atkRangeFixed * atkRangeFixed;
        // Each troop in the best cell counts the troops in that 3 × 3 block within atkRangeFixed,
        // itself included. The highest count wins, and the first in list order wins ties.
        foreach (Troop target in targets)
        {
            int targetCount = 0;

            foreach(int index in indexs)
            {
                List<Troop> list = _getPosList(index);

                foreach (Troop troop in list)
                {
                    int diffX = troop._fixedX - target._fixedX;
                    int diffY = troop._fixedY - target._fixedY;

                    int r2 = diffX * diffX + diffY * diffY;

                    if (r2 <= atkRangeFixed2)
                    {
                        ++targetCount;
                    }
                }
            }

            if (targetCount > maxCount)
            {
                targetTroop = target;
                maxCount = targetCount;
            }
        }

        if (targetTroop != null)
        {
            hasTarget = true;
            targetPos = new Vector2(targetTroop._x, targetTroop._y);
        }

        // The lists are emptied but kept in the dictionary for the next search; without this,
        // troops from one search would still be listed in the next.
        _clearPosDic();
    }

    /// <summary>
    /// Returns the list for a cell key, creating and storing an empty one on first use, so lookups
    /// of empty neighbour cells also add entries.
    /// </summary>
    private List<Troop> _getPosList(int key)
    {
        if (s_troopDic.ContainsKey(key))
        {
            return s_troopDic[key];
        }

        List<Troop> list = new List<Troop>();
        s_troopDic[key] = list;
        return list;
    }

    private void _clearPosDic()
    {
        foreach(KeyValuePair<int, List<Troop>> kvp in s_troopDic)
        {
            kvp.Value.Clear();
        }
    }
}
