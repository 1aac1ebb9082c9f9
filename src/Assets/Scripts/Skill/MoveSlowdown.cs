// 只降低移动速度的减速
public class MoveSlowdown : Slowdown
{
	public void Init(Troop target, float time, float moveFactor)
	{
		Init(target, time, moveFactor, 1f);
	}

	public override void OnDie()
	{
		Rollback();
		PoolBase<MoveSlowdown>.Release(this);
	}
}
