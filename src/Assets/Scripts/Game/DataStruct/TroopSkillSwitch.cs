using System.Collections.Generic;

// 一个玩家各兵种技能的开关; 开关在剩余时间(秒)走完后生效
public class TroopSkillSwitch
{
	private class State
	{
		public bool on;
		public float cd;
	}

	private readonly Dictionary<int, State> states = new Dictionary<int, State>();
	//可切换的兵种, 为空时全部可切换
	private readonly List<int> troops = new List<int>();

	public void Init(List<int> troops)
	{
		Reset();
		this.troops.AddRange(troops);
	}

	public void Reset()
	{
		states.Clear();
		troops.Clear();
	}

	public void Append(int playerId, Dictionary<int, TroopSkillRawState> changedData)
	{
		if (changedData == null) return;
		foreach (var pair in changedData)
		{
			Append(playerId, pair.Key, pair.Value.on, pair.Value.enable * 0.001f);
		}
	}

	public void Append(int playerId, int troopID, bool isOn, float nextEnableTime)
	{
		State s = GetState(troopID);
		s.on = isOn;
		s.cd = nextEnableTime;
	}

	//切换开关
	public void Trigger(int playerId, int troopID)
	{
		State s = GetState(troopID);
		s.on = !s.on;
	}

	public void Update(int playerId, float deltaTime)
	{
		foreach (State s in states.Values)
		{
			if (s.cd > 0)
			{
				s.cd -= deltaTime;
			}
		}
	}

	public bool IsOn(int troopID)
	{
		State s;
		return (troops.Count == 0 || troops.Contains(troopID)) && states.TryGetValue(troopID, out s) && s.on && s.cd <= 0;
	}

	private State GetState(int troopID)
	{
		State s;
		if (!states.TryGetValue(troopID, out s))
		{
			s = new State();
			states[troopID] = s;
		}
		return s;
	}
}
