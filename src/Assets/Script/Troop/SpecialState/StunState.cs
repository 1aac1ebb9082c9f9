// 眩晕: 一段时间内停止动作与移动
public class StunState : StateBase
{
	private Troop target;
	private float time;

	public void Init(Troop target, float time)
	{
		this.target = target;
		this.time = time;
		_priority = 6;
	}

	public override void Enter()
	{
		base.Enter();
		target.SetAutoMove(false);
		target.anim.Pause();
	}

	public override void Update(float deltaTime)
	{
		time -= deltaTime;
		if (time <= 0)
		{
			_isOver = true;
		}
	}

	public override void Leave()
	{
		target.anim.Resume();
		target.SetAutoMove(true);
	}

	protected override void Reset()
	{
		base.Reset();
		target = null;
	}
}
