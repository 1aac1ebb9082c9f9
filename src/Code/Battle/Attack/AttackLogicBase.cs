using UnityEngine;

public abstract class AttackLogicBase
{
	public abstract void Begin(Attack agent);

	public abstract bool Update(Attack agent, float deltaTime);

	public abstract void End(Attack agent);
}
