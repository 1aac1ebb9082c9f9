// Stand-in for CodeStage Anti-Cheat Toolkit's SpeedHackDetector: while enabled it compares, each interval, the time the
// game's clock (Time.realtimeSinceStartup) counts with the system's own clock; ahead by more than threshold seconds
// in maxFalsePositives intervals running, it sends OnSpeedHackDetected to its object and stops.
using System.Diagnostics;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
	public abstract class ActDetectorBase : MonoBehaviour { }

	public class SpeedHackDetector : ActDetectorBase
	{
		static SpeedHackDetector mInstance;

		public float interval = 1f, threshold = 0.5f;
		public int maxFalsePositives = 3;
		Stopwatch mClock;
		float mGameStart;
		int mStrikes;

		public static SpeedHackDetector Instance
		{
			get
			{
				if (mInstance == null) mInstance = new GameObject("Speed Hack Detector").AddComponent<SpeedHackDetector>();
				return mInstance;
			}
		}

		void Awake() { mInstance = this; }

		void OnEnable() { mClock = null; mStrikes = 0; }

		void Update()
		{
			if (mClock == null) { mClock = Stopwatch.StartNew(); mGameStart = Time.realtimeSinceStartup; return; }
			double real = mClock.Elapsed.TotalSeconds;
			if (real < interval) return;
			double game = Time.realtimeSinceStartup - mGameStart;
			mStrikes = game - real > threshold ? mStrikes + 1 : 0;
			mClock = null;
			if (mStrikes < maxFalsePositives) return;
			enabled = false;
			gameObject.SendMessage("OnSpeedHackDetected", null, SendMessageOptions.DontRequireReceiver);
		}
	}
}
