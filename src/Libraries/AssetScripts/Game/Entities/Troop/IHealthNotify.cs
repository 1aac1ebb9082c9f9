// 兵种血量变化与死亡的监听者
public interface IHealthNotify
{
	void OnHealthChanged(float hp);
	void OnDead();
}
