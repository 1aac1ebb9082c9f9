/*
 * Moves a troop along a straight line over a set time while its auto-move is off. Init converts
 * the push distance to fixed units and fixes the start and end points. Update eases toward the end
 * by the square root of the elapsed fraction, so motion is fastest at the start, and lands exactly
 * on the end point once time runs out. Leave clears the troop's target and turns auto-move back
 * on.
 */
using UnityEngine;
using System;

/// <summary>
/// 主动技能 推人的动作
/// </summary>
public class PushedState : StateBase {

    private Vector2Int _start_pos;
    private Vector2Int _end_pos;

    private float _total_time;
    private float _timer;
    private Troop target;

    public PushedState() { }

    public void Init(Troop target, Vector2 direction, float distance, float time) {
        this.target = target;
        _priority = 5;
        _start_pos = new Vector2Int(target._fixedX, target._fixedY);

        int disInFixed = MyUtils.FloatToFixed(distance);
        Vector2 dir = direction.normalized;
        int end_x = _start_pos.x + Mathf.CeilToInt(dir.x * disInFixed);
        int end_y = _start_pos.y + Mathf.CeilToInt(dir.y * disInFixed);
        _end_pos = new Vector2Int(end_x, end_y);

        _timer = 0;
        _total_time = time;
    }

    public void SetOver() {
        _isOver = true;
    }

    public override void Enter()
    {
        _isOver = false;
		target.SetAutoMove(false);
    }

    public override void Update(float deltaTime) {
        _timer += deltaTime;

        int _cur_fixed_x;
        int _cur_fixed_y;

        if (_timer >= _total_time)
        {
            _isOver = true;

            _cur_fixed_x = _end_pos.x;
            _cur_fixed_y = _end_pos.y;
        }
        else
        {
            // e.g. at a quarter of the time, sqrt(0.25) = 0.5, so the troop is already halfway.
            double percent = (_timer / _total_time);
            percent = Math.Sqrt(percent);

            _cur_fixed_x = Mathf.CeilToInt(Mathf.Lerp(_start_pos.x, _end_pos.x, (float)(percent)));
            _cur_fixed_y = Mathf.CeilToInt(Mathf.Lerp(_start_pos.y, _end_pos.y, (float)(percent)));
        }

        target.fixedX = _cur_fixed_x;
        target.fixedY = _cur_fixed_y;
        target.SetPosition();
    }

    public override void Leave() {
        target.ClearTarget();
        target.SetAutoMove(true);
    }

    protected override void Reset() {
        base.Reset();
        target = null;
    }
}
