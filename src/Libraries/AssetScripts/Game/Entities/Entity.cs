using UnityEngine;

// 战场实体(兵种、攻击、特效、宠物)的基类: 逻辑坐标(_x,_y 与定点 _fixedX,_fixedY), 高度 z, 朝向, 动画
public class Entity : MonoBehaviour
{
	[System.NonSerialized]
	public float _x;
	[System.NonSerialized]
	public float _y;
	[System.NonSerialized]
	public int _fixedX;
	[System.NonSerialized]
	public int _fixedY;
	[System.NonSerialized]
	public float z;
	[System.NonSerialized]
	public float scale = 1;

	[System.NonSerialized]
	public tk2dSpriteAnimator anim;
	[System.NonSerialized]
	public tk2dSprite sprite;
	[System.NonSerialized]
	public tk2dSprite spr_shadow;
	[System.NonSerialized]
	public Transform haloTrans;
	[System.NonSerialized]
	public Transform myTransform;

	//自动把逻辑坐标同步到显示
	[System.NonSerialized]
	public bool autoSyncPos = true;
	//显示在最上层(空中)
	[System.NonSerialized]
	public bool isOver;
	//显示在地面层(影子)
	[System.NonSerialized]
	public bool isGround;

	//外观挂件, 跟随朝向
	private Transform facade;
	private float _faceDirection = 1;
	private float _alpha = 1;

	public float x
	{
		get { return _x; }
		set
		{
			_x = value;
			_fixedX = MyUtils.FloatToFixed(value);
		}
	}

	public float y
	{
		get { return _y; }
		set
		{
			_y = value;
			_fixedY = MyUtils.FloatToFixed(value);
		}
	}

	public int fixedX
	{
		get { return _fixedX; }
		set
		{
			_fixedX = value;
			_x = MyUtils.FixedToFloat(value);
		}
	}

	public int fixedY
	{
		get { return _fixedY; }
		set
		{
			_fixedY = value;
			_y = MyUtils.FixedToFloat(value);
		}
	}

	public float alpha
	{
		get { return _alpha; }
		set
		{
			_alpha = value;
			if (sprite != null)
			{
				Color c = sprite.color;
				c.a = value;
				sprite.color = c;
			}
		}
	}

	// <0 朝右, >0 朝左
	public virtual float faceDirection
	{
		get { return _faceDirection; }
		set
		{
			_faceDirection = value;
			if (sprite != null)
			{
				sprite.scale = new Vector3(value < 0 ? -scale : scale, scale, 1);
			}
			SetFacadeDirection(value);
		}
	}

	protected virtual void Awake()
	{
		myTransform = transform;
		anim = GetComponent<tk2dSpriteAnimator>();
		if (anim != null)
		{
			anim.AnimationEventTriggered += OnAnimationEventTriggered;
		}
		sprite = GetComponent<tk2dSprite>();
		if (transform.childCount > 0)
		{
			spr_shadow = transform.GetChild(0).GetComponent<tk2dSprite>();
		}
	}

	protected virtual void LateUpdate()
	{
		if (autoSyncPos)
		{
			SetPosition();
		}
	}

	public virtual void OnAnimationEventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame)
	{
	}

	public void play(string name)
	{
		anim.Play(name);
	}

	//逻辑坐标 -> 显示坐标: 高度加在y上, 按y排序远近
	public void SetPosition()
	{
		float depth = isOver ? -1f : (isGround ? 1f : _y * 0.01f);
		transform.position = new Vector3(_x, _y + z, depth);
	}

	public void SetFacadeDirection(float direction)
	{
		if (facade != null)
		{
			facade.localScale = new Vector3(direction < 0 ? -1 : 1, 1, 1);
		}
	}

	public void UnbindFacade()
	{
		if (facade != null)
		{
			Destroy(facade.gameObject);
			facade = null;
		}
	}

	public virtual void destroyGameObject(string poolName)
	{
		GameObjectPool.Recycle(gameObject, poolName);
	}
}
