// 战斗中随效果变化的属性: 在基础值上叠加加成
public class DynamicProperty
{
	public class Value
	{
		public float add;

		public float GetValue(float baseValue)
		{
			return baseValue + add;
		}
	}

	public Value dodgeEffect = new Value();
	public Value manaResist = new Value();

	public void Clear()
	{
		dodgeEffect.add = 0;
		manaResist.add = 0;
	}
}
