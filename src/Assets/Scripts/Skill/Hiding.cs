// 隐身: 英雄进入隐藏状态, 不可被选中, 直到 Leave
public class Hiding : ITroopComponent
{
	private Troop target;
	private HideState state;

	public void Init(Troop target)
	{
		if (state != null) return;
		this.target = target;
		state = StateBase.Obtain(typeof(HideState)) as HideState;
		if (state == null) state = new HideState();
		state.Init(target);
		target.SwitchState(state);
		target.UntargetableIn();
	}

	public void Leave()
	{
		target.RemoveTroopComponent(this);
	}

	public void UpdateUnify(float deltaTime)
	{
	}

	public void OnDie()
	{
		if (target.GetOtherState() == state)
		{
			state.SetOver();
		}
		target.UntargetableOut();
		target = null;
		state = null;
		PoolBase<Hiding>.Release(this);
	}
}
