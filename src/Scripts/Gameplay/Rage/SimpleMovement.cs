/*
 * Moves a pooled entity from beside a hero to a point 0.6 units further out on the hero's side
 * over a set time, then recycles it. Init sets the path and places the entity, and Update follows
 * that path.
 */
using UnityEngine;

public class SimpleMovement : MonoBehaviour {
	private Entity _self_entity;

	private Vector3 _start_pos;
	private Vector3 _end_pos;
	private float _total_time;

	private float _timer;
	private const float MOVE_DISTANCE = 0.6f;

	public void Init(Troop hero, Entity selfEntity, Vector2 offset, float time)
	{
		_self_entity = selfEntity;

		// Scales the offset down by 250 before adding it to the hero's coordinates, so an offset
		// of (125, 50) becomes (0.5, 0.2).
		offset.x = offset.x / 250f;
		offset.y = offset.y / 250f;

		_start_pos = Vector3.zero;
		_end_pos = Vector3.zero;
		_start_pos.y = hero._y + 0.001f;
		_end_pos.y = _start_pos.y;
		if (hero.isLeft)
		{
			_start_pos.x = hero._x - offset.x;
			_end_pos.x = _start_pos.x - MOVE_DISTANCE;
		}
		else
		{
			_start_pos.x = hero._x + offset.x;
			_end_pos.x = _start_pos.x + MOVE_DISTANCE;
		}
		_start_pos.z = hero.z + offset.y;
		_end_pos.z = hero.z + offset.y * 0.5f;

		_total_time = time;
		_timer = 0;

		_self_entity.x = _start_pos.x;
		_self_entity.y = _start_pos.y;
		_self_entity.z = _start_pos.z;
	}

	private void Update()
	{
		_timer += Time.deltaTime;
		_timer = _timer > _total_time ? _total_time : _timer;
		float t = _timer / _total_time;

		float x = Mathf.Lerp(_start_pos.x, _end_pos.x, t);
		float y = Mathf.Lerp(_start_pos.y, _end_pos.y, t);
		// z is the end plus the start-to-end gap scaled by 1.1547·cos(π/2 − 2π/3·(1−t)). At t=0
		// that factor is about 1, which gives the start. At t=0.25 it peaks at 1.1547. At t=1 it
		// is 0, which gives the end.
		float z = Mathf.Cos(Mathf.PI * 0.5f - Mathf.PI * 2 / 3 * (1-t)) * (_start_pos.z - _end_pos.z) * 1.1547f + _end_pos.z;

		_self_entity.x = x;
		_self_entity.y = y;
		_self_entity.z = z;

		if (t >= 1)
		{
			GameObjectPool.Recycle(gameObject);
			Destroy(this);
		}
	}

}
