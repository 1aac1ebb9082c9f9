// 每隔一段时间回复生命
public class AutoHeal : ITroopComponent
{
	private Troop target;
	private float value;
	private float interval;
	private float timer;

	public void Init(Troop target, float value, float interval)
	{
		this.target = target;
		this.value = value;
		this.interval = interval;
		timer = interval;
	}

	public void UpdateUnify(float deltaTime)
	{
		timer -= deltaTime;
		if (timer <= 0)
		{
			timer += interval;
			target.Heal(value);
		}
	}

	public void OnDie()
	{
		target = null;
		PoolBase<AutoHeal>.Release(this);
	}
}
