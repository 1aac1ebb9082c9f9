/*
 * Takes a real name and an ID; on acceptance or dismissal it sets the static isDone flag and
 * replaces itself with the BattleSingle popup.
 */
using UnityEngine;

public class RealnameWin : MonoBehaviour
{
	public UILabel error_txt;
	public UILabel realname_txt;
	public UILabel id_txt;
	public UIButton btnOK;
	public UIButton btnClose;
	public static bool isDone = false;
	// Use this for initialization
	void Start()
	{
		EventDelegate.Add(btnOK.onClick, OnClickOK);
		EventDelegate.Add(btnClose.onClick, OnClickClose);
	}
	
	// Update is called once per frame
	void Update()
	{
	
	}

	void OnClickOK()
	{
		// Checks only that the name is non-empty and the ID is exactly 18 characters; btnClose
		// skips even this check.
		if (string.IsNullOrEmpty(realname_txt.text) || id_txt.text.Length != 18 )
		{
			error_txt.gameObject.SetActive(true);
			MyUtils.Bob(error_txt.gameObject, true);
			return;
		}
		OnClickClose();
	}

	void OnClickClose()
	{
		isDone = true;
		MyPage.RootPopDown(string.Empty);
		MyPage.RootPopUp("BattleSingle");
	}
}
