using UnityEngine;

namespace Game.GTime
{
	// 对局时间(毫秒), 与服务器时间校正
	public class GameTimeMgr : Singleton<GameTimeMgr>
	{
		private float startTime;

		public void Reset()
		{
			startTime = Time.realtimeSinceStartup;
		}

		public int GetGameTime()
		{
			return Mathf.RoundToInt((Time.realtimeSinceStartup - startTime) * 1000);
		}

		public void CheckTime(int serverTime)
		{
			startTime = Time.realtimeSinceStartup - serverTime * 0.001f;
		}
	}
}
