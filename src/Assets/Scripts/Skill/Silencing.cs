// 沉默: 一段时间内英雄不能释放主动技能
public class Silencing : ITroopComponent
{
	private Troop target;
	private float time;

	public void Init(Troop target, float time)
	{
		if (this.target == null)
		{
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.SKILL_SILENCE, target.playerID, true);
		}
		this.target = target;
		this.time = time;
	}

	public void UpdateUnify(float deltaTime)
	{
		time -= deltaTime;
		if (time <= 0)
		{
			target.RemoveTroopComponent(this);
		}
	}

	public void OnDie()
	{
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.SKILL_SILENCE, target.playerID, false);
		target = null;
		PoolBase<Silencing>.Release(this);
	}
}
