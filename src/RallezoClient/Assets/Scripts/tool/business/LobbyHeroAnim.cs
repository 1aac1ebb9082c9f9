/*
 * Shows the lobby hero as a tk2d sprite animation. SetHeroID loads the animation library named
 * after the entity and the player's current skin, plays idle, and sets the sprite's scale for the
 * chosen View. Pause, resume and sorting order pass straight through to the cached animator and
 * sprite. isClip swaps the shared material's shader between the clip and non-clip additive
 * variants.
 */
using UnityEngine;

public class LobbyHeroAnim : MonoBehaviour
{
	public enum View
	{
		Lobby,
		Reward,
		Halo
	};

	private int crtID = -1;
	private tk2dSpriteAnimator anim;
	private tk2dSprite sprite;
	/// <summary>
	/// Last value applied through isClip; the shader is looked up and set only when the value
	/// changes.
	/// </summary>
	private bool _isClip;

	void Awake()
	{
		anim = GetComponent<tk2dSpriteAnimator>();
		sprite = GetComponent<tk2dSprite>();
	}

	public void Pause()
	{
		anim.Pause();
	}

	public void Resume()
	{
		anim.Resume();
	}

	public int zOrder
	{
		get
		{
			return sprite.SortingOrder;
		}
	}

	public void SetZOrder(int order)
	{
		sprite.SortingOrder = order;
	}

	public bool isClip
	{
		set
		{
			if (_isClip != value)
			{
				MeshRenderer mr = gameObject.GetComponent<MeshRenderer>();
				if (mr != null && mr.sharedMaterial != null)
				{
					// This changes sharedMaterial, so every renderer using that material gets the
					// new shader.
					mr.sharedMaterial.shader = value ? Shader.Find("tk2d/BlendAdditiveVertexColorClip") : Shader.Find("tk2d/BlendAdditiveVertexColor");
				}
				_isClip = value;
			}
		}
	}

	public void SetHeroID(int troopID, View viewFlag)
	{
		crtID = troopID;
		EnetityInfo info = Grid.GetEnetityInfoByID(crtID);
		string name = (string)info.name;

		// The skin comes from the player's current hero info: skin 3 gives the path Anim/<name>_3,
		// and skin 0 keeps the plain name.
		if(Singleton<PlayerData>.Instance.currentHeroInfo.skinId != 0)
		{
			name += ("_" + Singleton<PlayerData>.Instance.currentHeroInfo.skinId);
		}
		anim.Library = Resources.Load<tk2dSpriteAnimation>(string.Format("Anim/{0}", name));
		anim.Play("idle");

		if (viewFlag == View.Reward)
		{
			// A negative x scale mirrors the sprite horizontally; troop 1001 keeps a positive
			// scale in every view.
			sprite.scale = troopID==1001?new Vector3(325f, 325f, 1f):new Vector3(-400f, 400f, 1f);
		}
		else if (viewFlag == View.Lobby)
		{
			//大厅，玩家头像
			sprite.scale = troopID==1001 ? new Vector3(320f, 320f, 1f) : new Vector3(-400f, 400f, 1f);
		}
		else if (viewFlag == View.Halo)
		{
			sprite.scale = troopID == 1001 ? new Vector3(240f, 240f, 1f) : new Vector3(-300f, 300f, 1f);
		}
	}
}
