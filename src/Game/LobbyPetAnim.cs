/*
 * Shows the lobby pet for a pet id: hides the object when PetConfig has no entry, otherwise
 * offsets it by the pet's distance and height, loads its animation library and plays idle.
 */
using UnityEngine;

public class LobbyPetAnim : MonoBehaviour
{
    tk2dSpriteAnimator anim;
	int crtID = -1;

	void Awake()
	{
		anim = GetComponentInChildren<tk2dSpriteAnimator>();
	}

	public void SetPet(int petID)
	{
		crtID = petID;
		PetProperty prop = PetConfig.GetProperty(petID);
		if(prop == null)
		{
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);
		transform.localPosition = new Vector3(-360 * prop.distance, 0, 0);
		anim.transform.localPosition = new Vector3(0, 400 * prop.high, 0);
		anim.Library = Resources.Load<tk2dSpriteAnimation>("Anim/"+ prop.lib);
		anim.Play("idle");
	}
}
