// 时缓: 一段时间内按系数改变移动速度与攻击间隔
public class Slowdown : ITroopComponent
{
	protected Troop target;
	private float time;
	private float moveFactor;
	private float weaponFactor;
	private bool applied;

	public void Init(Troop target, float time, float moveFactor, float weaponFactor)
	{
		this.target = target;
		this.time = time;
		this.moveFactor = moveFactor;
		this.weaponFactor = weaponFactor;
		target.moveSpeed = target.moveSpeed * moveFactor;
		target.WeaponSpeed = MyUtils.FloatToFixed(target.weaponSpeed * weaponFactor);
		applied = true;
	}

	//恢复原速度
	public void Rollback()
	{
		if (!applied) return;
		applied = false;
		target.moveSpeed = target.moveSpeed / moveFactor;
		target.WeaponSpeed = MyUtils.FloatToFixed(target.weaponSpeed / weaponFactor);
	}

	public void UpdateUnify(float deltaTime)
	{
		time -= deltaTime;
		if (time <= 0)
		{
			target.RemoveTroopComponent(this);
		}
	}

	public virtual void OnDie()
	{
		Rollback();
		PoolBase<Slowdown>.Release(this);
	}
}
