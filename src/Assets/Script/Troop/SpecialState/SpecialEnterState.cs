using UnityEngine;

// 召唤物出场: 播放出场特效, 期间不可被选中、不行动
public class SpecialEnterState : StateBase
{
	private const float ENTER_TIME = 0.5f;

	private Troop target;
	private string effect;
	private float timer;

	public void Init(Troop target, string effect)
	{
		this.target = target;
		this.effect = effect;
		_priority = 7;
	}

	public override void Enter()
	{
		base.Enter();
		timer = ENTER_TIME;
		target.UntargetableIn();
		target.SetAutoMove(false);
		target.play("idle");
		GameObject go = GameObjectPool.Instantiate(effect, DFE.instance.transform, target.transform.position);
		GameObject.Destroy(go, ENTER_TIME * 2);
	}

	public override void Update(float deltaTime)
	{
		timer -= deltaTime;
		if (timer <= 0)
		{
			_isOver = true;
		}
	}

	public override void Leave()
	{
		target.UntargetableOut();
		target.SetAutoMove(true);
	}

	protected override void Reset()
	{
		base.Reset();
		target = null;
	}
}
