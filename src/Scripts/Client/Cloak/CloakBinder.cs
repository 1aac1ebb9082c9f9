/*
 * Plays a cloak effect animation on a child of a Troop, mirrors it when the troop's face direction
 * is negative, and destroys itself once the animation stops.
 */
using UnityEngine;

public class CloakBinder : MonoBehaviour
{
	private Animation anim;
	private tk2dSprite sprite;

	private Troop parent;
	private bool flip = false;

	private void Awake()
	{
		anim = GetComponent<Animation>();
		sprite = GetComponent<tk2dSprite>();
	}

	private void Start()
	{
		parent = transform.parent.GetComponent<Troop>();
		if (parent.faceDirection < 0)
		{
			flip = true;
		}
		anim.Play();
        transform.localPosition = 10000*Vector3.one;
	}

	private void Update ()
	{
		if (sprite != null)
		{
			Color tempColor = sprite.color;
			sprite.color = Color.red;
			sprite.color = tempColor;
		}

		//Animation timeout. Destroy by itself.
		if (!anim.isPlaying)
		{
			Destroy(gameObject);
		}
	}

	private void LateUpdate ()
	{
		// LateUpdate runs after the animation has written the position each frame, so negating x
		// here mirrors the animated path, and the -1 x scale mirrors the sprite.
		if (flip)
		{
			//Flip
			transform.localPosition = new Vector3(-transform.localPosition.x, transform.localPosition.y, transform.localPosition.z);
			transform.localScale = new Vector3(-1, 1, 1);
		}
	}
}
