using UnityEngine;

/// <summary>
/// 喇叭广播条: 滚动文字(NoticeMsg 所在的 msg_txt)有内容时才显示底板
/// </summary>
public class SpeakerWin : MonoBehaviour
{
	public UISprite bg_spr;
	public UILabel msg_txt;

	void Update()
	{
		bg_spr.gameObject.SetActive(!string.IsNullOrEmpty(msg_txt.text));
	}
}
