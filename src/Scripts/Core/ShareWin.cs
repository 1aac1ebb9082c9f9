/*
 * Drives the share tab: shows the player's share link and a QR code for it, share and invite
 * counts, progress toward a global share target, and a button for claiming pending share rewards.
 * Refresh picks the link, regenerating the QR texture only when the link changes, and
 * RefreshReward updates reward and count labels. GetShareTexture renders the link with ZXing into
 * a 256×256 texture and stamps a small icon, framed in white, at the centre. Buttons share the
 * image, copy the link, save the QR image, or claim rewards through the server.
 */
using UnityEngine;
using System;
using ZXing;
using ZXing.QrCode;


public class ShareWin : TabSubviewBase
{
	public UIButton btn_copy_link;
	public UIButton btn_copy_image;
	public UIButton btn_gain_reward;
	public UIButton btn_copy;

	public UILabel lbl_reward_available;
	public UILabel lbl_share_status;
	public UILabel lbl_link;
	public UITexture texture_qr;
	public UILabel lbl_content;

	public UILabel lbl_total_share;
	public UISprite spr_progress_bar;

	/// <summary>
	/// Set after a successful photo save, so later save clicks only repeat the success hint; it is
	/// cleared on Refresh and after a failed save.
	/// </summary>
	bool has_saved = false;

	void Awake ()
	{
		btn_copy_link.onClick.Add (new EventDelegate (OnClickCopyLink));
		btn_copy_image.onClick.Add (new EventDelegate (OnClickSaveImage));
		btn_gain_reward.onClick.Add (new EventDelegate (OnClickReward));
		btn_copy.onClick.Add (new EventDelegate (OnClickCopy));

		UIEventListener.Get (lbl_share_status.gameObject).onPress = OnPressShareInfo;
		has_saved = false;
		// OnDestroy removes this subscription again, so the static Localization event does not
		// keep pointing at a destroyed window.
		Localization.onLocalize += OnLocalize;
	}

	void OnDestroy ()
	{
		Localization.onLocalize -= OnLocalize;
	}

	void OnLocalize()
	{
		// Re-formats the introduction text on a language change, but only while the window is
		// active; Refresh formats it again when the window is shown.
		if (this.gameObject.activeSelf) {
			lbl_content.text = Localization.Format ("share-introduction",
			                                        MyUtils.GetResourceDisplay (Grid.GetGameConfig<string> ("recruit_share_gold")),
			                                        MyUtils.GetResourceDisplay (Grid.GetGameConfig<string> ("recruit_checkin_gold")),
			                                        MyUtils.GetResourceDisplay (Grid.GetGameConfig<string> ("recruit_charge_crystal")));
		}
	}

	/// <summary>
	/// Link last rendered into the QR texture; starts empty so the first Refresh always builds the
	/// texture.
	/// </summary>
	string crt_link = string.Empty;

	public override void Refresh ()
	{
		RefreshReward ();
		has_saved = false;

		// A remote "share" value longer than one character overrides the player's own share link;
		// "1" (the value passed as default) or shorter falls back to it.
		string shareLink = BraneVioConfig.GetString("share", "1");
		if (shareLink.Length <= 1) {
			shareLink = Singleton<PlayerData>.Instance.shareLink;
		}
		// Regenerating the QR code creates a new texture, so it is done only when the link differs
		// from the one already shown.
		if (!shareLink.Equals (crt_link)) {
			crt_link = shareLink;
			lbl_link.text = crt_link;
			texture_qr.mainTexture = GetShareTexture (crt_link);
		}

		lbl_content.text = Localization.Format ("share-introduction", 
		                                        MyUtils.GetResourceDisplay (Grid.GetGameConfig<string> ("recruit_share_gold")),
		                                        MyUtils.GetResourceDisplay (Grid.GetGameConfig<string> ("recruit_checkin_gold")),
		                                        MyUtils.GetResourceDisplay (Grid.GetGameConfig<string> ("recruit_charge_crystal")));
		// Fill is the global share count divided by the target (read with 3000000 as its default
		// argument); for example 1500000 of 3000000 gives a half-full bar.
		int totalShare = Grid.GetGameConfig<int> ("share_mission_target", 3000000);
		lbl_total_share.text = string.Format ("{0}/{1}", Singleton<PlayerData>.Instance.allShareNum, totalShare);
		spr_progress_bar.fillAmount = (float)(Singleton<PlayerData>.Instance.allShareNum) / (float)totalShare;
	}

	/// <summary>
	/// Returns QR pixels sized to width × height with no quiet-zone margin. Error correction level
	/// Q tolerates roughly a quarter of damaged codewords, which leaves room for the centre icon
	/// GetShareTexture paints over it.
	/// </summary>
	static Color32[] Encode (string textForEncoding, int width, int height)
	{
		var writer = new ZXing.BarcodeWriter {
			Format = ZXing.BarcodeFormat.QR_CODE,
			Options = new ZXing.QrCode.QrCodeEncodingOptions {
				Height = height,
				Width = width,
				Margin = 0,
				ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.Q,
			}
		};
		return writer.Write (textForEncoding);
	} 

	void RefreshReward ()
	{
		ShareRewards rw = Singleton<PlayerData>.Instance.shareRewards;
		lbl_reward_available.text = string.Format ("(g){0}      (stone){1}", rw.recruitGold, rw.recruitCrystal);
		// The claim button is enabled only while there is gold or crystal waiting to be collected.
		btn_gain_reward.isEnabled = rw.recruitGold > 0 || rw.recruitCrystal > 0;
		lbl_share_status.text = string.Format ("(clk){0}      (ivt){1}", Singleton<PlayerData>.Instance.shareNum, rw.totalNum);
	}


	void OnClickCopyLink ()
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");

		// Shares the current QR texture together with the link text through the native bridge.
		MobileNative.ShareImage ((Texture2D)texture_qr.mainTexture, crt_link);
	}


	void OnClickCopy ()
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");

		MobileNative.SetClipboard (crt_link);

		Singleton<NotificationCenter>.Instance.Notify (NotificationID.SHOW_HINT_WORDS, new object[]{ Localization.Get ("copy-success", true) });
	}


	void OnClickSaveImage ()
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");

		if (!has_saved) {
			// PNG-encodes the QR texture and saves it through the native bridge; OnFinishSavePhoto
			// receives the result.
			MobileNative.SavePhoto (((Texture2D)texture_qr.mainTexture).EncodeToPNG (), OnFinishSavePhoto);
		} else {
			Singleton<NotificationCenter>.Instance.Notify (NotificationID.SHOW_HINT_WORDS, new object[]{ Localization.Get ("save-success", true) });
		}
	}

	void OnFinishSavePhoto (string error)
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");

		// An empty or null error string means the save succeeded.
		if (string.IsNullOrEmpty (error)) {
			Singleton<NotificationCenter>.Instance.Notify (NotificationID.SHOW_HINT_WORDS, new object[]{ Localization.Get ("save-success", true) });

			has_saved = true;
		} else {
			Singleton<NotificationCenter>.Instance.Notify (NotificationID.SHOW_HINT_WORDS, new object[]{ Localization.Get ("save-failed", true) });
			has_saved = false;
		}
	}

	void OnClickReward ()
	{
		// On a successful claim the reward labels are re-read from player data; returning true
		// reports that the callback handled the response.
		WebSocketClient.instance.GainShareReward (s => {
			if (s) {
				RefreshReward ();
				return true;
			} else {
				return false;
			}
		});
	}

	void OnPressShareInfo (GameObject go, bool pressed)
	{
		// Pressing the status label opens an info popup at its position, and releasing closes it,
		// so the popup lasts only while held.
		if (pressed) {
			GameObject infoGo = MyPage.RootPopUp ("ItemInfoWin");
			ItemInfoPopup infoPopup = infoGo.GetComponent<ItemInfoPopup> ();
			if (infoPopup != null) {
				string title = Localization.Get ("share-status", true);
				string benifitDesc = Localization.Format ("click-num", string.Empty) 
				                     + string.Format ("(clk){0}", Singleton<PlayerData>.Instance.shareNum)
				                     + "      " + Localization.Format ("invite-num", string.Empty);

				if (Singleton<PlayerData>.Instance.shareRewards != null) {
					benifitDesc += string.Format ("(ivt){0}", Singleton<PlayerData>.Instance.shareRewards.totalNum);
				} else {
					// Without share reward data, the invite count is shown as question marks.
					benifitDesc += "????";
				}

				infoPopup.Init (title, benifitDesc, lbl_share_status.transform.position, false);
			}
		} else {
			MyPage.RootPopDown ("ItemInfoWin");
		}
	}

	public static Texture2D GetShareTexture (string link)
	{
		// The QR code is encoded at the texture's own 256×256 size, so the pixel array from Encode
		// fills the texture exactly.
		Texture2D t = new Texture2D (256, 256, TextureFormat.RGBA32, false);
		t.wrapMode = TextureWrapMode.Clamp;

		Color32[] color32 = Encode (link, t.width, t.height);

		t.SetPixels32 (color32);

		// Loads "mini_icon" from Resources; it must be readable for GetPixels and smaller than 256
		// pixels on each side.
		Texture2D icon = Resources.Load ("mini_icon") as Texture2D;
		Color[] icon_pl = icon.GetPixels ();

		// The icon is centred: a 48-pixel icon gives x = y = round(208 × 0.5) = 104, covering
		// pixels 104 to 151.
		int x = Mathf.RoundToInt ((t.width - icon.width) * 0.5f);
		int y = Mathf.RoundToInt ((t.height - icon.height) * 0.5f);

		int w = icon.width;
		int h = icon.height;

		for (int i = 0; i < w; i++) {
			for (int j = 0; j < h; j++) {
				// GetPixels returns rows from the bottom up, so pixel (i, j) sits at index j × w +
				// i.
				t.SetPixel (x + i, y + j, icon_pl [j * w + i]);
			}
		}

		int padding = 4;
		// Paints a 4-pixel white frame around the icon; for the 48-pixel example this covers 100
		// to 155 on each axis, and pixels inside the icon are left unchanged.
		for (int xx = x - padding; xx < x + w + padding; xx++) {
			for (int yy = y - padding; yy < y + h + padding; yy++) {
				if (xx < x || xx >= x + w || yy < y || yy >= y + h)
					t.SetPixel (xx, yy, Color.white);
			}
		}

		// Apply uploads the SetPixel changes to the GPU; without it the texture would show none of
		// them.
		t.Apply ();

		return t;
	}
}
