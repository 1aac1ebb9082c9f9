using System.Collections.Generic;

// 兵种技能(EnetityInfo 的技能配置)对事件的响应, 返回的指令与技能一一对应(下标即技能序号)
// 配置项: resist_hit 受致命伤害时存活的几率, resist_range 免疫远程普攻, revive 复活次数,
//         mov_spd_slow/time 冰爆减速, custom_expect 击杀计数
public class TroopSkillGroup
{
	private readonly List<HeroSkillInfo> skills = new List<HeroSkillInfo>(1);
	private readonly Dictionary<string, float> runtime = new Dictionary<string, float>();
	private Troop troop;
	private PlayerSyncData player;
	private int troopId;
	private int reviveTimes;

	//技能开关(玩家切换)
	public bool IsActive { get; private set; }

	public void Init(EnetityInfo info, PlayerSyncData syncData, Troop troop)
	{
		Release();
		HeroSkillInfo skill = info.GetTroopSkill();
		if (skill != null)
		{
			skills.Add(skill);
		}
		this.troop = troop;
		player = syncData;
		troopId = info.id;
		IsActive = player.tsSwitch.IsOn(troopId);
	}

	public void Update(Troop troop, float deltaTime)
	{
		IsActive = player != null && player.tsSwitch.IsOn(troopId);
	}

	public List<TS_CMD> EventCMD(TroopEventCMD cmd, List<object> ps)
	{
		List<TS_CMD> cmds = new List<TS_CMD>(skills.Count);
		for (int i = 0; i < skills.Count; i++)
		{
			cmds.Add(React(skills[i], cmd, ps));
		}
		return cmds;
	}

	private TS_CMD React(HeroSkillInfo skill, TroopEventCMD cmd, List<object> ps)
	{
		switch (cmd)
		{
		case TroopEventCMD.ON_HURT:
			float chance = skill.GetValue<float>("resist_hit", 0);
			return chance > 0 && troop.ran.Range(0, 1000) < chance * 1000 ? TS_CMD.RESIST_HIT : TS_CMD.NONE;
		case TroopEventCMD.ON_DEAD:
			return skill.ContainsKey("resist_hit") ? TS_CMD.RESIST_HIT : TS_CMD.NONE;
		case TroopEventCMD.ON_NORMAL_RANGE_DAMAGE:
			return skill.ContainsKey("resist_range") ? TS_CMD.RESIST_HIT : TS_CMD.NONE;
		case TroopEventCMD.ON_DIE:
			if (reviveTimes < skill.GetValue<int>("revive", 0))
			{
				reviveTimes++;
				return TS_CMD.REVIVE;
			}
			return TS_CMD.NONE;
		case TroopEventCMD.ON_ICE_BLAST:
			return skill.ContainsKey("mov_spd_slow") ? TS_CMD.SLOW_DOWN_TARGET : TS_CMD.NONE;
		case TroopEventCMD.ON_KILL_NUM_CHANGED:
			if (!skill.ContainsKey("custom_expect"))
			{
				return TS_CMD.NONE;
			}
			float num;
			runtime.TryGetValue("custom_expect", out num);
			runtime["custom_expect"] = num + ((FloatVector)ps[0]).value;
			return TS_CMD.UPDATE_2_CUSTOM_NUM;
		case TroopEventCMD.ON_CUSTOM_NUM_CHANGED:
			if (skill.ContainsKey("custom_expect"))
			{
				runtime["custom_expect"] = ((FloatVector)ps[1]).value;
			}
			return TS_CMD.NONE;
		}
		return TS_CMD.NONE;
	}

	// 技能数值, 战斗中累计的数值优先
	public float GetInfo(string key, int index)
	{
		float v;
		if (runtime.TryGetValue(key, out v))
		{
			return v;
		}
		return skills[index].GetValue<float>(key, 0);
	}

	public string GetString(string key, int index)
	{
		return skills[index].GetValue<string>(key, string.Empty);
	}

	public void Release()
	{
		skills.Clear();
		runtime.Clear();
		troop = null;
		player = null;
		reviveTimes = 0;
		IsActive = false;
	}
}
