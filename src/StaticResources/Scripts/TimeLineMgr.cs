using UnityEngine;

namespace ELVIVIA.TimeLine
{
	// 管理播放中的时间线, 每条时间线是以 guid 命名的子物体
	public class TimeLineMgr : MonoSingleton<TimeLineMgr>
	{
		public void Remove(string guid)
		{
			Transform timeline = transform.Find(guid);
			if (timeline != null)
			{
				Destroy(timeline.gameObject);
			}
		}
	}
}
