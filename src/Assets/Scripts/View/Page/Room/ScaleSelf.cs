/*
 * Eases the sprite's width and height toward 76, closing a fifth of the remaining gap each frame.
 */
using UnityEngine;

public class ScaleSelf : MonoBehaviour {
	private UISprite spt;
	public float size;

	void Start () {
		spt = GetComponent<UISprite>();
	}

	void Update () {
		size += (76 - size)*0.2f;
		spt.width = spt.height = (int)size;
	}
}
