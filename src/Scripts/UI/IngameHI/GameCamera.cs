using UnityEngine;

// 战斗镜头: 移向目标位置; 关注的玩家放技能时由技能锁定、缩放(ppm)与注视; 震屏
public class GameCamera : MonoBehaviour
{
	private const float FOLLOW_K = 0.1f;

	private static GameCamera _instance;
	public static GameCamera instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<GameCamera>();
			}
			return _instance;
		}
	}

	public Camera uiCamera;

	[System.NonSerialized]
	public Vector3 targetPosition;
	[System.NonSerialized]
	public Vector3 logic_position;
	//移到目标位置所用的剩余时间
	[System.NonSerialized]
	public float lockTime;
	//关注的玩家方位
	[System.NonSerialized]
	public int followPos = 1;
	//缩放: 每米像素数
	[System.NonSerialized]
	public float ppm = 250;

	private float targetPPM = 250;
	private float recordPPM = 250;
	private float ppmTime;

	private bool skillLock;
	private float skillBackPPM;
	private Vector3 lookPos;
	private float lookK;

	private float shakeTime;
	private float shakeInterval;
	private float shakeTimer;
	private Vector3 shakeAmplitude;
	private Vector3 shakeOffset;

	public bool isLeft
	{
		get { return followPos == 1 || followPos == 3; }
	}

	public void Reset()
	{
		PlayerSyncData self = PlayerSyncData.self;
		followPos = self != null ? self.pos : 1;
		skillLock = false;
		shakeTime = 0;
		shakeOffset = Vector3.zero;
		lockTime = 0;
		logic_position = targetPosition = transform.position;
	}

	public void SetPPM(float value)
	{
		ppm = targetPPM = value;
		ppmTime = 0;
	}

	public void RecordPPM()
	{
		recordPPM = ppm;
	}

	// time 秒内恢复记录的缩放
	public void UsePPMRecord(float time)
	{
		targetPPM = recordPPM;
		ppmTime = time;
	}

	private bool IsFollowed(int playerID)
	{
		PlayerSyncData psd = DFE.instance.GetPlayerSyncData(playerID);
		return psd != null && psd.pos == followPos;
	}

	public void SkillLockCamera(int playerID)
	{
		if (IsFollowed(playerID) && !skillLock)
		{
			skillLock = true;
			skillBackPPM = targetPPM;
			lookPos = logic_position;
			lookK = FOLLOW_K;
		}
	}

	public void SkillUnlockCamera(int playerID)
	{
		if (IsFollowed(playerID))
		{
			SkillForceUnlockCamera();
		}
	}

	public void SkillForceUnlockCamera()
	{
		if (skillLock)
		{
			skillLock = false;
			targetPPM = skillBackPPM;
			ppmTime = 0.5f;
		}
	}

	public void SkillSetPPM(int playerID, float value)
	{
		if (skillLock && IsFollowed(playerID))
		{
			targetPPM = value;
			ppmTime = 0.5f;
		}
	}

	// 以系数k每帧靠近注视点
	public void SkillLookAt(int playerID, Vector3 pos, float k)
	{
		if (skillLock && IsFollowed(playerID))
		{
			lookPos = pos;
			lookK = k;
		}
	}

	// 结束时看向最后倒下的位置
	public void LookCare(Vector3 pos)
	{
		skillLock = false;
		targetPosition = pos;
		lockTime = 0.3f;
	}

	public void InitShake(float time, Vector3 amplitude, float interval)
	{
		shakeTime = time;
		shakeAmplitude = amplitude;
		shakeInterval = interval;
		shakeTimer = 0;
	}

	// 界面物体的世界坐标 -> 界面根节点下的坐标(像素)
	public Vector3 GetUIPosition(Vector3 worldPos, Vector3 offset = default(Vector3))
	{
		Transform root = UIRoot.list[0].transform;
		return (worldPos - root.position) * (1f / root.localScale.x) + offset;
	}

	void LateUpdate()
	{
		float dt = Time.deltaTime;
		Vector3 goal = skillLock ? lookPos : targetPosition;
		float k = skillLock ? lookK : FOLLOW_K;
		if (!skillLock && lockTime > 0)
		{
			k = Mathf.Min(dt / lockTime, 1);
			lockTime -= dt;
		}
		logic_position = logic_position + (goal - logic_position) * k;

		ppm = ppmTime > dt ? ppm + (targetPPM - ppm) * (dt / ppmTime) : targetPPM;
		ppmTime -= dt;

		if (shakeTime > 0)
		{
			shakeTime -= dt;
			shakeTimer -= dt;
			if (shakeTimer <= 0)
			{
				shakeTimer = shakeInterval;
				shakeOffset = new Vector3(Random.Range(-shakeAmplitude.x, shakeAmplitude.x), Random.Range(-shakeAmplitude.y, shakeAmplitude.y), 0);
			}
		}
		else
		{
			shakeOffset = Vector3.zero;
		}
		Vector3 p = logic_position + shakeOffset;
		transform.position = new Vector3(p.x, p.y, transform.position.z);
	}
}
