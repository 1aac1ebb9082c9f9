/*
 * Remembers how the last PVE game was entered so that Restart can leave the current game and start
 * the same kind again. Each RecordEnter clears the old record first. Restart then checks, in
 * order, Halloween data, an embattle level and the connection state to pick which
 * SingleGameManager start method to call.
 */
using UnityEngine;

/// <summary>
/// 进入某个PVE入口的记录，用于重新游戏
/// 不使用DFE内部的是防止误操作，注意不要泛用化。
/// </summary>
public class PveEntranceRecord : Singleton<PveEntranceRecord> {
	// 双修
	private int embattleLevel;
	private int roomType;
	
	private HalloweenData _halloweenData;
	public HalloweenData halloweenData {
		get {
			return _halloweenData;
		}
	}

	/// <summary>
	/// 记录进入快速战斗
	/// </summary>
	/// <param name="roomType">房间类型</param>
	public void RecordEnter(int roomType) {
		Reset();
		this.roomType = roomType;
	}

	public void RecordEnter(int roomType, int embattle) {
		Reset();
		this.roomType = roomType;
		embattleLevel = embattle;
	}

	public void RecordEnter(HalloweenData data) {
		Reset();
		_halloweenData = data;
	}

	private void Reset() {
		_halloweenData = null;
		roomType = -1;
		embattleLevel = -1;
	}

	public void Restart() {
		// LeaveGame runs before the new start, and each start method records its entry again, so
		// repeated restarts keep the same record.
		DFE.instance.LeaveGame(true);
		if (_halloweenData != null) {
			SingleGameManager.instance.StartHalloweenGame (_halloweenData);
		} else if (embattleLevel != -1) {
			SingleGameManager.instance.StartEmbattleLevels(embattleLevel);
		} else if (WebSocketClient.instance.IsConnected) {
			SingleGameManager.instance.StartNetSingleGame(roomType);
		} else {
			SingleGameManager.instance.StartSingleGame(roomType);
		}
	}
}
