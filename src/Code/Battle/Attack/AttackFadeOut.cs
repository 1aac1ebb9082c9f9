using UnityEngine;

// 渐出特效(透明度由start_a变为end_a)
public class AttackFadeOut : AttackLogicBase
{
	private float total_time;	//渐变总时间
	private float timer;	//渐变当前进度计时
	private float start_a;	//初始透明度
	private float end_a;	//结束时透明度

	public AttackFadeOut()
	{
	}

	public override void Begin(Attack agent)
	{
		timer = 0;
		agent.alpha = start_a;
	}

	// 返回true代表完成
	public override bool Update(Attack agent, float deltaTime)
	{
		timer += deltaTime;
		timer = timer > total_time ? total_time : timer;
		agent.alpha = Mathf.Lerp(start_a, end_a, timer/total_time);
		return timer >= total_time;
	}

	public override void End(Attack agent)
	{
	}

	public void Init(float time, float start_a, float end_a)
	{
		this.total_time = time;
		this.start_a = start_a;
		this.end_a = end_a;
	}
}
