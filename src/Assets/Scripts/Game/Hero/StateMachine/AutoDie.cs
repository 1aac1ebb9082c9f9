// 到时死亡(召唤物的存在时间)
public class AutoDie : ITroopComponent
{
	private Troop target;
	private float lifeTime;

	public void Init(Troop target, float lifeTime)
	{
		this.target = target;
		this.lifeTime = lifeTime;
	}

	public void UpdateUnify(float deltaTime)
	{
		lifeTime -= deltaTime;
		//生命归零, 由兵种行为在组件更新之外处理死亡
		if (lifeTime <= 0)
		{
			target.willHp = 0;
			target.hp = 0;
		}
	}

	public void OnDie()
	{
		target = null;
		PoolBase<AutoDie>.Release(this);
	}
}
