/*
 * Keeps the client-side state of the embattle mode: buildings, the build queue, morale, the
 * protection timer, the defence formation, the current enemy target, and battle records. Server
 * payloads come in through EmbattlePveModel.InitData, InitManor and InitRecordList, which hand
 * each key to a per-object parser and then raise NotificationCenter events so views can refresh.
 * Timed values (mine silver, build time, morale, protection, enemy wait) store a server value plus
 * a Time.realtimeSinceStartup stamp and work out the current value when read. Requests go out
 * through WebSocketClient. An attack result can only be sent after target and StartCost have been
 * set, because Reset clears the target.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// One battle log entry, always seen from the local player's side: the fields describe the opponent
/// and this player's own gains or losses.
/// </summary>
public class EmbattleRecord
{
	public string	playerId;
	public string	playerName;
	public int		recordId;
	public int		grabSilver;
	public int		score;
	/// <summary>
	/// Filled only for attacks; a defence entry keeps the default 0.
	/// </summary>
	public int		cost;
	public DateTime	match_at;
	public string	guild;			// guild_name 军团名

	public int hero_id;		// 英雄 牌ID
	public int hero_level;
	public int hero_skill;	

	public bool		isAttack;
	public bool		win;

	public EmbattleRecord()
	{
	}

	/// <summary>
	/// Gets the opponent name, the match time and the score; DateTime is formatted with the current
	/// culture.
	/// </summary>
	public string GetBrief()
	{
		return string.Format("{0} {1} score:{2}", playerName, match_at, score);
	}

	public string FightType()
	{
		return isAttack ? Localization.Get("embattle_attack") : Localization.Get("embattle_defence");
	}
	
	public string Result()
	{
		return win ? Localization.Get("result-win") : Localization.Get("result-lose");
	}

	/// <summary>
	/// Gets the elapsed time as server "now" minus match_at, so a match_at later than server time
	/// gives a negative span.
	/// </summary>
	public string ResultTime()
	{
		TimeSpan diff = Singleton<ServerData>.Instance.Now - match_at;
		return MyUtils.GetTimeIntervalString(diff);
	}

	/// <summary>
	/// Fills the entry from a server record, given the local player id. If self_id equals the
	/// attack id, the record is an attack: the opponent is the defender, and score, grab, cost and
	/// win come from attack_info. Otherwise it is a defence: the opponent is the attacker, grab is
	/// negated (a defender loses silver), win means "fail" == 0, and recordId is set only when fail
	/// &gt; 0. The opponent's hero and guild fields are optional and keep their old values when
	/// absent. Returns whether this was an attack.
	/// </summary>
	public bool Init(IDictionary<string, object> item, int self_id )
	{
		// 战斗记录
		int attackId  = Convert.ToInt32(item["attack"]);
		int defenceId = Convert.ToInt32(item["defence"]);
		bool isAttack = attackId == self_id;
		
		// attack_info and defence_info come as JSON strings inside the record, so they are parsed
		// a second time here.
		var attackInfo  = DataParser.DeserializeObject<Dictionary<string, object>>(item["attack_info"] as string);
		var defenceInfo = DataParser.DeserializeObject<Dictionary<string, object>>(item["defence_info"] as string);
		
		match_at = DataParser.ParseDateTime(item["match_at"]);
		// Cleared first so that only a failed defence, set below, carries a record id.
		recordId = 0;

		
		IDictionary<string, object> opponent = null;
		if (isAttack)
		{
			opponent = defenceInfo;
			playerId = defenceId.ToString();
			score = Convert.ToInt32(attackInfo["score"]);
			grabSilver = Convert.ToInt32(attackInfo["grab"]);
			cost = Convert.ToInt32(attackInfo["cost"]);
			win = Convert.ToBoolean(attackInfo["win"]);
		}
		else
		{
			opponent = attackInfo;
			playerId = attackId.ToString();
			score = Convert.ToInt32(defenceInfo["score"]);
			// Example: a defender whose grab is 300 stores -300.
			grabSilver = -Convert.ToInt32(defenceInfo["grab"]);
			int isFail = Convert.ToInt32(item["fail"]);
			if (isFail > 0)
			{
				// add record id
				recordId = Convert.ToInt32(item["id"]);
			}
			win = isFail == 0;
		}

		// The local isAttack is copied to the field only at the end, after all parsing is done.
		playerName	= opponent["nickname"] as string;
		if (opponent.ContainsKey("guild_name"))
		{
			guild	= opponent["guild_name"] as string;
		}

		if ( opponent.ContainsKey("hero_id") )
		{
			hero_id	= Convert.ToInt32(opponent["hero_id"]);
		}

		if ( opponent.ContainsKey("hero_level") )
		{
			hero_level	= Convert.ToInt32(opponent["hero_level"]);
		}

		if ( opponent.ContainsKey("hero_skill") )
		{
			hero_skill	= Convert.ToInt32(opponent["hero_skill"]);
		}

		this.isAttack = isAttack;

		return isAttack;
	}
}

/// <summary>
/// Shared level, cost, time and capacity data for one building. Subclasses set buildingType and
/// _titleIndex in their constructors, and these choose the localization keys.
/// </summary>
public class BuildingBase
{
	public int			Level;

	public BuildingType	buildingType;

	public int			upgrade_cost;
	/// <summary>
	/// Upgrade time in seconds, as given to MyUtils.FormatTime.
	/// </summary>
	public long			upgreade_time;
	public int			max_value;
	protected string	_titleIndex;

	public BuildingBase()
	{
		Level = 1;
		buildingType = BuildingType.BUILDING_TYPE_NONE;
		upgrade_cost = 0;
		upgreade_time = 0;
	}
	
	/// <summary>
	/// Needs the level, cost, time and max keys; a missing key throws KeyNotFoundException.
	/// </summary>
	public virtual void InitBuildingData(IDictionary<string, object> data)
	{
		Level			= Convert.ToInt32(data["level"]);
		upgrade_cost	= Convert.ToInt32(data["cost"]);
		upgreade_time	= Convert.ToInt64(data["time"]);
		max_value		= Convert.ToInt32(data["max"]);
	}

	public string GetTitle()
	{
		return Localization.Get(_titleIndex);
	}

	public virtual string GetBackIcon()
	{
		return string.Empty;
	}

	public virtual string GetInfo()
	{
		return string.Format("Lv {0}", Level);
	}

	public string GetCost()
	{
		return string.Format(Localization.Get("embatlle_upgrade_cost"), upgrade_cost);
	}

	public string GetBuildTime()
	{
		return string.Format(Localization.Get("embatlle_upgrade_time"), MyUtils.FormatTime(upgreade_time));
	}
	
	/// <summary>
	/// The brief format key is the title key plus "_brief", e.g. "embatlle_castle_brief".
	/// </summary>
	public string GetBriefFormat()
	{
		return Localization.Get(_titleIndex + "_brief");
	}
}

/// <summary>
/// Registered as BUILDING_TYPE_MONEY, so EmbattlePveModel keeps it in _money and shows moneyLv and
/// moneyMax from it.
/// </summary>
public class Castle : BuildingBase
{
	public Castle()
	{
		buildingType = BuildingType.BUILDING_TYPE_MONEY;
		_titleIndex = "embatlle_castle";
	}

	public override string GetBackIcon()
	{
		return "embattle_cc";
	}

	/// <summary>
	/// Format arguments are {0}=Level and {1}=max_value; the same holds for Hall and Barracks.
	/// </summary>
	public override string GetInfo()
	{
		return string.Format(GetBriefFormat(), Level, max_value);
	}
}

public class Hall : BuildingBase
{
	public Hall()
	{
		buildingType = BuildingType.BUILDING_TYPE_HALL;
		_titleIndex = "embatlle_hall";
	}
	
	public override string GetBackIcon()
	{
		return "embattle_home";
	}

	public override string GetInfo()
	{
		return string.Format(GetBriefFormat(), Level, max_value);
	}
}

public class Barracks : BuildingBase
{
	public Barracks()
	{
		buildingType = BuildingType.BUILDING_TYPE_POPULATION;
		_titleIndex = "embatlle_barracks";
	}

	public override string GetBackIcon()
	{
		return "embattle_troop";
	}

	public override string GetInfo()
	{
		return string.Format(GetBriefFormat(), Level, max_value);
	}
}

public class Mine : BuildingBase
{
	/// <summary>
	/// Server silver count at the moment timeStamp was taken.
	/// </summary>
	private int _silverInMine;
	public int speedPerMinute;
	/// <summary>
	/// Silver per second, derived from speedPerMinute.
	/// </summary>
	public float mineSpeed;
	public float timeStamp;
	
	public Mine()
	{
		buildingType = BuildingType.BUILDING_TYPE_MINE;
		_titleIndex = "embatlle_mine";
	}

	/// <summary>
	/// Works out the current silver: the stored amount plus elapsed seconds times the per-second
	/// rate, capped at max_value. Example: cur 100, speed 120/min gives 2/s; after 30 s that is
	/// 160, which a max of 150 caps to 150. Convert.ToInt32 rounds the fraction to nearest, not
	/// down.
	/// </summary>
	public int silverInMine
	{
		get
		{
			int temp = 0;
			float curTime = Time.realtimeSinceStartup;
			float dis = curTime - timeStamp;
			temp = _silverInMine + Convert.ToInt32(dis * mineSpeed);
			if (temp > max_value)
			{
				temp = max_value;
			}
			return temp;
		}
	}

	public override void InitBuildingData(IDictionary<string, object> data)
	{
		base.InitBuildingData(data);
		_silverInMine = Convert.ToInt32(data["cur"]);
		speedPerMinute = Convert.ToInt32(data["speed"]);
		// Example: speed 90 per minute gives 1.5 per second.
		mineSpeed = speedPerMinute / 60.0f;
		// Resets the extrapolation base, so the server value is the truth at the time of each
		// update.
		timeStamp = Time.realtimeSinceStartup;
	}

	public override string GetBackIcon()
	{
		return "embattle_mine";
	}

	/// <summary>
	/// Format arguments are {0}=Level, {1}=max, {2}=current mine silver, {3}=speed per minute.
	/// </summary>
	public override string GetInfo()
	{
		return string.Format(GetBriefFormat(), Level, max_value, silverInMine, speedPerMinute);
	}
}


public class Storage : BuildingBase
{
	public int silverInStorage;
	
	public Storage()
	{
		buildingType = BuildingType.BUILDING_TYPE_STORAGE;
		_titleIndex = "embatlle_storage";
	}

	public override void InitBuildingData(IDictionary<string, object> data)
	{
		base.InitBuildingData(data);
		silverInStorage = Convert.ToInt32(data["cur"]);
	}

	public override string GetBackIcon()
	{
		return "embattle_storage";
	}

	public override string GetInfo()
	{
		return string.Format(GetBriefFormat(), Level, max_value, silverInStorage);
	}
}

/// <summary>
/// The single build-queue slot: its build type (0 means idle) and a countdown that runs from the
/// stamp taken when LeftTime was set.
/// </summary>
public class BuildingInfo
{
	private int		_buildType;
	private int		_leftTime;
	private float	_timeStamp;
	public int		totalTime;
	
	public BuildingInfo()
	{
	}
	
	/// <summary>
	/// Maps BuildType 0 to 4 to a display label; any other value throws IndexOutOfRangeException.
	/// </summary>
	public string GetBuildType()
	{
		string[] bts = { "无建造队列", "在建银矿", "在建指挥部", "在建兵营", "在建仓库" };
		return bts[_buildType];
	}

	public int BuildType
	{
		get
		{
			return _buildType;
		}
		set
		{
			_buildType = value;
		}
	}

	/// <summary>
	/// Each key is optional and keeps its old value when absent. If total is still 0, it falls back
	/// to the remaining time, so FillAmount does not divide by zero on the first update.
	/// </summary>
	public void InitData(IDictionary<string, object> temp)
	{
		if (temp.ContainsKey("type"))
		{
			BuildType	= Convert.ToInt32(temp["type"]);
		}

		if (temp.ContainsKey("left"))
		{
			LeftTime = Convert.ToInt32(temp["left"]);
		}
		if (temp.ContainsKey("total"))
		{
			totalTime = Convert.ToInt32(temp["total"]);
		}

		if (totalTime == 0)
		{
			totalTime = LeftTime;
		}

		Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_BUILDER_CHANGE, null);
	}
	
	/// <summary>
	/// Returns the seconds left, counting down from the stamp. When the countdown reaches zero it
	/// stores 0 and fires EMBATTLE_LEVEL_UP_FINISH. Later calls see _leftTime 0 and skip the block,
	/// so the event fires once per countdown. An idle queue (type 0) always returns 0.
	/// </summary>
	public int CheckLeftTime()
	{
		if (_buildType == 0)
		{
			return 0;
		}
		
		int total = _leftTime;
		if (total > 0)
		{
			float dis = Time.realtimeSinceStartup - _timeStamp;
		
			total -= Convert.ToInt32(dis);
			if (total <= 0)
			{
				_leftTime = 0;
				
				// notify finished
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_LEVEL_UP_FINISH);
			}
		}
		
		return total;
	}

	public int LeftTime
	{
		get
		{
			return CheckLeftTime();
		}
		set
		{
			// Stores one extra second. Example: left 10 stored as 11, so right after setting it
			// still reads 11, and it reaches 0 only after 11 whole seconds.
			_leftTime = value + 1;
			_timeStamp = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// Progress from 0 to 1 for a bar, as (total - left) / total. Example: total 100, left 25 gives
	/// 0.75; finished or idle gives 1.
	/// </summary>
	public float FillAmount()
	{
		float fill = 1.0f;
		if (LeftTime == 0)
		{;}
		else
		{
			fill = ((totalTime - LeftTime) * 1.0f / totalTime);
		}
		return fill;
	}

	/// <summary>
	/// Signets needed, as a ceiling division of the time left by the seconds one signet saves.
	/// Example: 125 s left with 60 s per signet gives 2 remainder 5, so 3.
	/// </summary>
	public int SpeedupCost()
	{
		int time_one = Grid.glorysignet_speedup();
		int speedup_count = LeftTime / time_one;
		if ((LeftTime % time_one) != 0)
		{
			speedup_count += 1;
		}
		return speedup_count;
	}
}


/// <summary>
/// Morale that regains value over time, up to 100; read it through morale or LeftSeconds.
/// </summary>
public class Morale
{
	private int _morale;
	private float _timeStamp;
	private float _speed;
	
	
	public Morale()
	{
	}
	
	public float speed
	{
		set
		{
			_speed = value;
		}
	}
	
	/// <summary>
	/// Setting it stores the server value and restarts the stamp; getting it gives the floored
	/// current value.
	/// </summary>
	public int morale
	{
		get
		{
			int ret = (int)Math.Floor(cur_morale());
			return ret;
		}
		
		set
		{
			_morale = value;
			_timeStamp = Time.realtimeSinceStartup;
		}
	}
	
	/// <summary>
	/// Adds elapsed seconds times _speed to the stored value. On first passing 100, it writes 100
	/// back to _morale and notifies EMBATTLE_MORALE_CHANGE; values already at 100 or above skip the
	/// whole block.
	/// </summary>
	private float cur_morale()
	{
		float morale = _morale;
		if (morale < 100)
		{
			float dis = (Time.realtimeSinceStartup - _timeStamp) * _speed;
			morale += dis;
			if (morale > 100)
			{
				morale = _morale = 100;
				
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_MORALE_CHANGE, null);
			}
		}
		return morale;
	}
	
	/// <summary>
	/// Seconds until 100, floored. Example: morale 70 at speed 0.5 gives 30 / 0.5 = 60.
	/// </summary>
	public int LeftSeconds()
	{
		float leftMorale = 100 - cur_morale();
		if (leftMorale <= 0)
		{
			return 0;
		}
		
		float time = leftMorale / _speed;
		int ret = (int)Math.Floor(time);
		return ret;
	}
}

/// <summary>
/// An enemy manor found by search, with its formation plus score, silver and guild, and a wait
/// deadline for the fight.
/// </summary>
public class ManorInfoEx : ManorInfo
{
	/// <summary>
	/// Absolute realtimeSinceStartup deadline; 0 or less means no wait is running.
	/// </summary>
	private float _enemyLocktime;

	public string guild;
	public int score;
	public int silver;

	public ManorInfoEx()
	{
	}
	
	public ManorInfoEx(FormationInfo info, int playerID, string nickName )
		: base(info, playerID, nickName)
	{
	}

	/// <summary>
	/// Copies the enemy's formation fields from the string parsed by EmFormationInfo; enemy_id,
	/// enemy_score and enemy_silver must be present.
	/// </summary>
	public void InitManor(IDictionary<string, object> data)
	{
		string enemy_formation = data["enemy_formation"] as string;
		EmFormationInfo em_info = EmFormationInfo.CreateFromString(enemy_formation);
		
		playerUserId = (int)(Convert.ToInt32(data["enemy_id"]));

		playerNickName = data["enemy_nickname"] as string;
		heroInfo = em_info.heroInfo;
		haloInfo = em_info.haloInfo;
		petInfo = em_info.petInfo;
		glyphsList = em_info.glyphsList;
		
		package = em_info.package;
		country = em_info.country;
		guildId = em_info.guildId;
		guildName = em_info.guildName;
		title = em_info.title;
		formation = em_info.data;
		
		score = Convert.ToInt32(data["enemy_score"]);
		silver = Convert.ToInt32(data["enemy_silver"]);
		guild = data["enemy_guild"] as string;
	}

	public void StartWaitTimeout()
	{
		_enemyLocktime = Time.realtimeSinceStartup + Grid.embatlle_search_wait();
	}

	public void StartWaitTimeout(int left_seconds)
	{
		_enemyLocktime = Time.realtimeSinceStartup + left_seconds;
	}

	/// <summary>
	/// Polled by callers. Once the deadline passes, it clears the deadline, so it fires once, and
	/// hands off to EmbattlePveModel.OnEmbattleTimeout. Returns true only on that firing call.
	/// </summary>
	public bool CheckWaitTimeout()
	{
		bool running = false;
		if (_enemyLocktime > 0 && Time.realtimeSinceStartup > _enemyLocktime)
		{
			_enemyLocktime = 0;
			Singleton<PlayerData>.Instance.embattleData.OnEmbattleTimeout();
			running = true;
		}
		return running;
	}

	public int LeftWaitTime
	{
		get
		{
			if (_enemyLocktime <= 0)
			{
				return 0;
			}
			// Truncated to whole seconds; it can briefly be negative between the deadline passing
			// and the next CheckWaitTimeout.
			return (int)(_enemyLocktime - Time.realtimeSinceStartup);
		}
	}
}

/// <summary>
/// Tracks one enemy search in flight: Reset marks it pending, SetResult marks it done and
/// broadcasts EMBATTLE_ENEMY_UPDATE with this object.
/// </summary>
public class SearchInfo
{
	private float	starttime;
	/// <summary>
	/// Starts true so that nothing reads as pending before the first search.
	/// </summary>
	private bool	isGetResult	= true;

	public SearchInfo()
	{
		
	}

	public void Reset()
	{
		starttime = Time.realtimeSinceStartup;
		isGetResult = false;
	}

	public void SetResult(bool success)
	{
		isGetResult = true;

		Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_ENEMY_UPDATE, new object[] { this });
	}

	/// <summary>
	/// Whole seconds since Reset, cut down to an int before being returned as a float.
	/// </summary>
	public float SearchPassTime
	{
		get
		{
			return (int)(Time.realtimeSinceStartup - starttime);
		}
	}

	public bool IsGetResult
	{
		get
		{
			return isGetResult;
		}
	}
}

/// <summary>
/// Countdown for the protection period (em_break_at), in seconds from the stamp taken on the last
/// nonzero Reset.
/// </summary>
public class ProtectInfo
{
	private int		leftSeconds;
	private float	starttime;
	
	public ProtectInfo()
	{
	}
	
	/// <summary>
	/// Notifies EMBATTLE_BREAK_AT_CHANGE only when the value actually changes, so repeated server
	/// pushes of the same value stay silent.
	/// </summary>
	public void Reset(int left)
	{
		int old = leftSeconds;
		
		leftSeconds = left;
		if (leftSeconds != 0)
		{
			starttime = Time.realtimeSinceStartup;
		}
		
		if (old != leftSeconds)
		{
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_BREAK_AT_CHANGE, new object[] { leftSeconds });
		}
	}
	
	/// <summary>
	/// Returns the seconds left. On expiry it sets leftSeconds to 0 and notifies with 0, so it
	/// fires once per period.
	/// </summary>
	public int CheckLeftTime()
	{
		int temp = 0;
		if (leftSeconds == 0)
		{;}
		else
		{
			int dis = (int)(Time.realtimeSinceStartup - starttime);
			if (dis >= leftSeconds)
			{
				temp = 0;
				leftSeconds = 0;
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_BREAK_AT_CHANGE, new object[] { temp });
			}
			else
			{
				temp = leftSeconds - dis;
			}
		}
		return temp;
	}
}

/// <summary>
/// Builds silver thresholds as base_silver times each comma-separated rate in the
/// embattle_silver_levels config, used to label a target's wealth. Example: base 1000 with
/// "0.5,1,2" gives 500, 1000, 2000.
/// </summary>
class ShowTargetRich
{
	private int[] _levels;
	
	public ShowTargetRich(int base_silver)
	{
		string value = Grid.GetGameConfig<string>("embattle_silver_levels");
		if (!string.IsNullOrEmpty(value))
		{
			var temp = value.Split(',');
			var rates = Array.ConvertAll(temp, Convert.ToDouble);
			_levels = new int[rates.Length];
			for (int i=0; i<_levels.Length; i ++)
			{
				_levels[i] = (int)(base_silver * rates[i]);
			}
		}
	}
	
	/// <summary>
	/// Picks the first threshold at or above value and uses its 1-based position in the
	/// localization key. With the thresholds above, 1200 gives key level_3, and 3000, above them
	/// all, gives level_4.
	/// </summary>
	public string ShowText(int value)
	{
		int index = 0;
		for (; index < _levels.Length; index ++)
		{
			if (_levels[index] >= value)
			{
				break;
			}
		}
		return Localization.Get("(silver)") + Localization.Get(String.Format("embattle_silver_level_{0}", index + 1));
	}
}


/// <summary>
/// The main embattle model: it owns each building object, the build queue, morale, protection,
/// records and search state, and routes server data into them.
/// </summary>
public class EmbattlePveModel
{
	private bool				_getEmbattleData;

	/// <summary>
	/// Set through SetCurBuilding; null when the type has no building.
	/// </summary>
	public BuildingBase			curBuilding;

	private int					_score;
	private EmFormationInfo		_formation;
	private ManorInfoEx			_target;

	public string				tempRecord;	
	/// <summary>
	/// Silver taken into the fight; HandleAttackResult subtracts the returned cost from it.
	/// </summary>
	private int					_startCost;
	
	/// <summary>
	/// Set by CheckFormationSetDirty while the formation is edited, and cleared by
	/// CheckSaveFormation or SaveFormation.
	/// </summary>
	private bool				_formationDirty;

	// building
	private Castle				_money		= new Castle();
	private Barracks			_population	= new Barracks();
	private Mine				_mine		= new Mine();
	private Storage				_storage	= new Storage();
	private Hall				_hall		= new Hall();	// 指挥部
	
	public BuildingInfo			_build		= new BuildingInfo();

	
	// 士气
	private Morale				_morale	= new Morale();

	
	public ProtectInfo			break_at	= new ProtectInfo();

	/// <summary>
	/// InitRecordList fills this list with all records, attacks and defences alike.
	/// </summary>
	public List<EmbattleRecord> _records	= new List<EmbattleRecord>();
	public List<EmbattleRecord> _attackRecords	= new List<EmbattleRecord>();

	public SearchInfo			searchInfo = new SearchInfo();

	public EmbattlePveModel()
	{
	}


	public int BuildType
	{
		get
		{
			return _build.BuildType;
		}
	}
	public string BuildDesp
	{
		get
		{
			return _build.GetBuildType();
		}
	}
	
	public int BuildLeft
	{
		get
		{
			return _build.LeftTime;
		}
	}
	
	public int CheckBuildingLeftTime()
	{
		return _build.CheckLeftTime();
	}

	public int StartCost
	{
		set
		{
			_startCost = value;
		}
	}

	public int Score
	{
		get
		{
			return _score;
		}
	}

	public int mineLv
	{
		get
		{
			return _mine.Level;
		}
	}

	public int silverInMine
	{
		get
		{
			return _mine.silverInMine;
		}
	}

	public int mineSpeed
	{
		get
		{
			return _mine.speedPerMinute;
		}
	}

	public int mineMax
	{
		get
		{
			return _mine.max_value;
		}
	}	
	
	public int mineUpgradeCost
	{
		get
		{
			return _mine.upgrade_cost;
		}
	}	

	public int moneyLv
	{
		get
		{
			return _money.Level;
		}
	}
	
	public int moneyMax
	{
		get
		{
			return _money.max_value;
		}
	}
	
	public int moneyUpgradeCost
	{
		get
		{
			return _money.upgrade_cost;
		}
	}	

	public int populationLv
	{
		get
		{
			return _population.Level;
		}
	}
	
	public int populationMax
	{
		get
		{
			return _population.max_value;
		}
	}
	
	public int populationUpgradeCost
	{
		get
		{
			return _population.upgrade_cost;
		}
	}
	
	public int hallLv
	{
		get
		{
			return _hall.Level;
		}
	}
	
	public int storageLv
	{
		get
		{
			return _storage.Level;
		}
	}

	public int storageMax
	{
		get
		{
			return _storage.max_value;
		}
	}
	
	public int silverInStorage
	{
		get
		{
			return _storage.silverInStorage;
		}
	}

	public int storageUpgradeCost
	{
		get
		{
			return _storage.upgrade_cost;
		}
	}

	public int glory_signet
	{
		get
		{
			int num = 0;
			// The signet count is read from the player's inventory item and is 0 when the item is
			// missing.
			ItemInfo ii = Singleton<PlayerData>.Instance.FindItemByItemID((int)ItemID.GLORYS_SIGNET);
			if (ii != null)
			{
				num = ii.num;
			}
			return num;
		}
	}

	public EmFormationInfo	formation
	{
		get
		{
			return _formation;
		}
	}

	/// <summary>
	/// Marks the formation unsaved only while DFE is in edit mode on the embattle formation.
	/// </summary>
	public void CheckFormationSetDirty()
	{
		if (DFE.instance.editMode && DFE.instance.embattleFormation)
		{
			_formationDirty = true;
		}
	}

	/// <summary>
	/// If an embattle fight is in progress, it reports a loss and leaves the game through
	/// HandleInBattleTimeoutResult.
	/// </summary>
	public bool CheckExitFight()
	{
		if (DFE.instance.embattleBattle)
		{
			HandleInBattleTimeoutResult();

			return true;
		}
		return false;
	}

	public void OnEmbattleTimeout()
	{
		CheckExitFight();

		Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_WAIT_TIMEOUT);
	}

	/// <summary>
	/// If the embattle formation has unsaved edits, it asks the user first: confirming saves and
	/// then runs onComplete, and cancelling runs onComplete without saving. The dirty flag is
	/// cleared at once, so the prompt shows only once per edit session.
	/// </summary>
	public void CheckSaveFormation(Action onComplete)
	{
		// 阵法数据修改
		if (DFE.instance.embattleFormation && _formationDirty)
		{
			Alert.Init(Localization.Get("embattle_formation_dirty"), () =>
			           {
				SaveFormation(onComplete);
			},
			onComplete);
			_formationDirty = false;
		}
		else if (onComplete != null)
		{
			onComplete();
		}
	}

	// 士气
	public int Morale
	{
		get
		{
			return _morale.morale;
		}
	}
	
	public int MoraleLeftSeconds
	{
		get
		{
			return _morale.LeftSeconds();
		}
	}

	public ManorInfoEx target
	{
		get
		{
			return _target;
		}
		set
		{
			_target = value;
		}
	}

	/// <summary>
	/// Clearing _target means any later HandleAttackResult has no target, so callers must send
	/// results before this.
	/// </summary>
	public void Reset()
	{
		tempRecord = string.Empty;

		_target = null;
	}

	public bool IsUnlockOpenEmbattle()
	{
		PlayerData pd = Singleton<PlayerData>.Instance;
		bool open = false;
		if (pd.effect != null)
		{
			if (pd.effect.ContainsKey("open_embattle"))
			{
				open = Convert.ToBoolean(pd.effect["open_embattle"]);
			}
		}
		return open;
	}
	
	/// <summary>
	/// Assumes pd.effect is not null, unlike IsUnlockOpenEmbattle, which checks it.
	/// </summary>
	public void SetUnlockOpenEmbattle()
	{
		PlayerData pd = Singleton<PlayerData>.Instance;
		pd.effect["open_embattle"] = true; 
	}

	public bool IsGetData()
	{
		return _getEmbattleData;
	}
	
	public void SetGetData()
	{
		_getEmbattleData = true;
	}

	public void SetCurBuilding(BuildingType bt)
	{
		curBuilding = GetBuilding(bt);
	}

	/// <summary>
	/// Returns the model's single instance for each type; BUILDING_TYPE_NONE and any other value
	/// give null.
	/// </summary>
	public BuildingBase GetBuilding(BuildingType bt)
	{
		BuildingBase bc = null;
		switch (bt)
		{
			case BuildingType.BUILDING_TYPE_MINE:
				bc = _mine;
				break;
			case BuildingType.BUILDING_TYPE_MONEY:
				bc = _money;
				break;
			case BuildingType.BUILDING_TYPE_POPULATION:
				bc = _population;
				break;
			case BuildingType.BUILDING_TYPE_STORAGE:
				bc = _storage;
				break;
			case BuildingType.BUILDING_TYPE_HALL:
				bc = _hall;
				break;
		}
		return bc;
	}

	/// <summary>
	/// Server building payloads arrive as JSON tokens and are turned into dictionaries before
	/// parsing.
	/// </summary>
	private void UpdateMine(object o)
	{
		_mine.InitBuildingData(((JToken)o).ToObject<IDictionary<string, object>>());
		
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_MINE_CHANGE, null);
	}

	private void UpdateMoney(object o)
	{
		_money.InitBuildingData(((JToken)o).ToObject<IDictionary<string, object>>());
		
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_MONEY_CHANGE, null);
	}

	/// <summary>
	/// The hall update raises no notification of its own.
	/// </summary>
	private void UpdateHall(object o)
	{
		_hall.InitBuildingData(((JToken)o).ToObject<IDictionary<string, object>>());
	}

	private void UpdatePopulation(object o)
	{
		_population.InitBuildingData(((JToken)o).ToObject<IDictionary<string, object>>());
		
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_POPULATION_CHANGE, null);
	}

	private void UpdateStorage(object o)
	{
		_storage.InitBuildingData(((JToken)o).ToObject<IDictionary<string, object>>());
		
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_STORAGE_CHANGE, null);
	}

	/// <summary>
	/// Speed comes from the payload when present, otherwise from the configured morale_restore.
	/// cur_morale applies it per elapsed second.
	/// </summary>
	private void UpdateMorale(object o)
	{
		var temp = ((JToken)o).ToObject<IDictionary<string, object>>();
		if (temp.ContainsKey("morale"))
		{
			_morale.morale = Convert.ToInt32(temp["morale"]);
		}

		if (temp.ContainsKey("speed"))
		{
			_morale.speed = Convert.ToSingle(temp["speed"]);
		}
		else
		{
			// morale_restore：每分钟恢复的士气值
			_morale.speed = Grid.morale_restore();
		}

		Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_MORALE_CHANGE, null);
	}
	
	private void UpdateBuild(object o)
	{
		var temp = ((JToken)o).ToObject<IDictionary<string, object>>();
		_build.InitData(temp);
	}
	
	// messages
	public void OnFullMorale(IDictionary<string, object> data)
	{
		bool success = false;
		if (data.ContainsKey("success"))
		{
			success = Convert.ToBoolean(data["success"]);
		}
		if (success)
		{
			InitData(data);
		}
	}

	/// <summary>
	/// Starts the enemy wait countdown from the server's left_time; needs target to be set already.
	/// </summary>
	public void OnReturnFightStart(IDictionary<string, object> data)
	{
		bool success = false;
		if (data.ContainsKey("success"))
		{
			success = Convert.ToBoolean(data["success"]);
		}
		if (success)
		{
			int left_time = Convert.ToInt32(data["left_time"]);
			target.StartWaitTimeout(left_time);
		}
	}

	/// <summary>
	/// Applies a full or partial server state. Each key is optional and updates only its own part,
	/// so the same method serves login data, upgrades and search replies.
	/// </summary>
	public void InitData(IDictionary<string, object> data)
	{
		if (data.ContainsKey("mine"))
		{
			UpdateMine(data["mine"]);
		}
		if (data.ContainsKey("money"))
		{
			UpdateMoney(data["money"]);
		}
		if (data.ContainsKey("population"))
		{
			UpdatePopulation(data["population"]);
		}
		if (data.ContainsKey("storage"))
		{
			UpdateStorage(data["storage"]);
		}
		if (data.ContainsKey("hall"))
		{
			UpdateHall(data["hall"]);
		}
		if (data.ContainsKey("em_formation"))
		{
			try
			{
				string em_formation = data["em_formation"] as string;
				_formation = EmFormationInfo.CreateFromString(em_formation);
			}
			catch
			{
				_formation = new EmFormationInfo();
			}
		}
		if (data.ContainsKey("em_score"))
		{
			_score = Convert.ToInt32(data["em_score"]);
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_SCORE_CHANGE, new object[] { _score });
		}
		
		if (data.ContainsKey("em_break_at"))
		{
			int temp = Convert.ToInt32(data["em_break_at"]);
			break_at.Reset(temp);
		}
		
		if (data.ContainsKey("build"))
		{
			UpdateBuild(data["build"]);
		}
		
		if (data.ContainsKey("morale"))
		{
			UpdateMorale(data["morale"]);
		}

		// Updates the inventory count in place; if the item is missing it only logs, and the
		// change event is raised either way.
		if (data.ContainsKey("glorysignet"))
		{
			int num = Convert.ToInt32(data["glorysignet"]);
			ItemInfo ii = Singleton<PlayerData>.Instance.FindItemByItemID((int)ItemID.GLORYS_SIGNET);
			if (ii != null)
			{
				ii.num = num;
			}
			else
			{
				Debug.LogErrorFormat("glorysignet empty");
			}
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_GLORY_SIGNET_CHANGE, null);
		}
	}
	
	/// <summary>
	/// Ensures a formation exists, lets it serialize its own state, then sends it. onComplete runs
	/// only when the server reports success; the dirty flag is cleared before the reply arrives.
	/// </summary>
	public void SaveFormation(Action onComplete)
	{
		if (_formation == null)
		{
			_formation = new EmFormationInfo();
		}
		_formation.SaveData();
		// send request
		WebSocketClient.instance.EmbattleSaveFormation(_formation, (bool success) => 
		{
			if (success && onComplete != null)
			{
				onComplete();
			}
			return false;
		});
		_formationDirty = false;
	}

	/// <summary>
	/// Handles the search reply: a result counts as found if it is marked success or carries
	/// enemy_formation. The same payload is then passed to InitData to refresh this player's own
	/// data, and finally searchInfo ends the search with the outcome.
	/// </summary>
	public void InitManor(IDictionary<string, object> data)
	{
		bool success = false;
		if (data.ContainsKey("success"))
		{
			success = Convert.ToBoolean(data["success"]);
		}
		
		if (data.ContainsKey("enemy_formation"))
		{
			success = true;
		}

		if (success)
		{
			_target = new ManorInfoEx();
			_target.InitManor(data);
		}

		InitData(data);

		searchInfo.SetResult(success);
	}

	/// <summary>
	/// Returns how many signets are needed to cover cost beyond the silver in storage. Storage must
	/// exceed cost for 0. Example: storage 300, cost 1000, 250 silver per signet gives need 700,
	/// which is 2 remainder 200, so 3. With storage equal to cost, need is 0 and the result is 0.
	/// </summary>
	public int CheckCost(int cost)
	{
		int ret = -1;
		int silverInStorage = this.silverInStorage;
		if (silverInStorage > cost)
		{
			ret = 0;
		}
		else
		{
			int need = cost - silverInStorage;
			int unit = Grid.glorysignet_silver();
			ret = need / unit;
			if ((need % unit) > 0)
			{
				ret ++;
			}
		}
		return ret;
	}

	/// <summary>
	/// Replaces both lists. Only entries with an id are parsed, and every parsed entry goes into
	/// _records.
	/// </summary>
	public void InitRecordList(List<object> data)
	{
		_records.Clear();
		_attackRecords.Clear();

		int self_id = Singleton<PlayerData>.Instance.id;

		for (int i = 0; i < data.Count; i++)
		{
			var temp = (data[i] as JToken).ToObject<IDictionary<string, object>>();
			if (temp.ContainsKey("id"))
			{
				EmbattleRecord er = new EmbattleRecord();
				er.Init(temp, self_id);
				_records.Add(er);
			}
		}
	}

	/// <summary>
	/// Sends the fight result read from DFE and EmbattleRecorder. On a win the replay is compressed
	/// and the team's remaining cost is returned; on a loss both are empty or 0. Nothing is sent
	/// when no replay was recorded.
	/// </summary>
	public void HandleAttackResult()
	{
		bool isWin = DFE.instance.isLeftWin;

		string recordData = Singleton<EmbattleRecorder>.Instance.LatestRecord;
		if (recordData != null && recordData.Length > 0)
		{
			string record	= isWin ? MyUtils.CompressStringToBase64String(recordData) : string.Empty;
			int cost		= isWin ? DFE.instance.GetTeamCost(true) : 0;
		
			HandleAttackResult(isWin, cost, record);
		}
		else
		{
			Debug.LogError("embattle record data null");
		}
	}

	/// <summary>
	/// A timed-out fight always counts as a loss with no record and no returned cost, and then the
	/// game is left.
	/// </summary>
	public void HandleInBattleTimeoutResult()
	{
		if (DFE.instance.gameRunning)
		{
			// 超时为失败
			HandleAttackResult(false, 0, string.Empty);
		}
		else
		{
			HandleAttackResult(false, 0, string.Empty);
		}

		Reset();

		DFE.instance.LeaveGame(true);
	}

	/// <summary>
	/// Silver grabbed is the start cost minus what returns. Example: start 500 and return 200 give
	/// 300; a loss returns 0, so the whole 500. It reads target and player position 1 for the hero
	/// fields, so Reset must come after the send.
	/// </summary>
	private void HandleAttackResult(bool isWin, int returnCost, string record)
	{
		int grab = _startCost - returnCost;

		PlayerSyncData lhs = DFE.instance.GetPlayerSyncDataByPos(1);
		
		WebSocketClient.instance.EmbattleGameResult(new Dictionary<string, object>() 
		                                            {
			{ "win", isWin },
			{ "id", target.playerUserId },
			{ "nickname", target.playerNickName },
			{ "silver", grab },
			{ "record", record },
			{ "self_hero_id", lhs.currentHero },
			{ "self_hero_level", lhs.heroLv },
			{ "self_hero_skill", lhs.heroSkillLv },
			{ "target_hero_id", target.heroInfo.id },
			{ "target_hero_level", target.heroInfo.level },
			{ "target_hero_skill", target.heroInfo.skillLV }
		}, null);

		Reset();
		
		Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_FIGHT_FINISH, null);
	}

	/// <summary>
	/// Returns false and offers a fallback when no formation data exists; accepting starts a DFE
	/// game whose last argument is a random int from 1 to 4, since the int Random.Range excludes
	/// its upper bound.
	/// </summary>
	public bool CheckEmbattleData()
	{
		bool ret = true;
		if (formation == null || !formation.HasData())
		{
			Alert.Init(Localization.Get("embattle_formation_alert"), () =>
			           {
				SoundManager.PlaySFX("Sounds/sfx/decide");
				// 开启阵法自动战斗
				DFE.instance.StartGame(20, 4, UnityEngine.Random.Range(1, 5));
			});
			ret = false;
		}
		return ret;
	}

	/// <summary>
	/// A cost of 0 is taken as "already max level". Otherwise, if storage covers the cost, it sends
	/// at once with 0 signets. If not, it asks for confirmation of the signet count and checks the
	/// owned signets only when the user confirms.
	/// </summary>
	public void SendUpgradeCmd(UInt16 buildingType, int cost, Func<bool, bool> onComplete)
	{
		if (cost == 0)
		{
			Alert.Init(Localization.Get("embattle_level_max_alert"));
		}
		else
		{
			var ret = CheckCost(cost);
			if (ret == 0)
			{
				WebSocketClient.instance.EmbattleUpgrade(ret, buildingType, onComplete);
			}
			else
			{
				Alert.Init(string.Format(Localization.Get("embattle_build_use_glorysignet") + "\n\n(medal){0}", ret),
				           () =>
				           {
					if (ret > Singleton<PlayerData>.Instance.GetItemNum(ItemID.GLORYS_SIGNET))
					{
						Alert.Init(Localization.Get("embattle_less_glorysignet"));
						return;
					}
					
					WebSocketClient.instance.EmbattleUpgrade(ret, buildingType, onComplete);
				});
			}
		}
	}
	
	/// <summary>
	/// Sends the speedup for the current build type only when enough signets are owned; the count
	/// is usually taken from BuildingInfo.SpeedupCost.
	/// </summary>
	public void DoSpeedup(int use_count, Func<bool, bool> onComplete)
	{
		var have_count = Singleton<PlayerData>.Instance.GetItemNum(ItemID.GLORYS_SIGNET);
		if (have_count < use_count)
		{
			Alert.Init(Localization.Get("embattle_less_glorysignet"));
		}
		else
		{
			WebSocketClient.instance.EmbattleUpgradeSpeedup(use_count, BuildType, onComplete);
		}
	}

	/// <summary>
	/// Searches only if the player's storage silver reaches the configured search threshold. It
	/// marks searchInfo pending before sending, and returns whether a request went out.
	/// </summary>
	public bool SearchEnemy(Func<bool, bool> onComplete = null)
	{
		bool doFindEnemy = false;
		
		int cost = 0;
		
		EmbattlePveModel pm = Singleton<PlayerData>.Instance.embattleData;
		int silver = pm.silverInStorage;
		if (silver < Grid.embatlle_search_silver())
		{
			Alert.Init(Localization.Get("embattle_less_silver_alert"));
		}
		else
		{
			searchInfo.Reset();
			WebSocketClient.instance.EmbattleFindEnemy(cost, onComplete);
			doFindEnemy = true;
		}

		return doFindEnemy;
	}
}
