/*
 * Shows a promotional image over the screen with IMGUI, at most once per configured interval.
 * ShowPromotion creates the single instance on first use and passes JSON to Load. Load checks the
 * time since the last show, which is kept in PlayerPrefs, and if enough has passed it starts
 * LoadConfig. LoadConfig downloads the image, sizes and centres it, and calls Show. OnGUI then
 * eases the window from below the screen toward a target position. Clicking the image opens the
 * link, and clicking the close button slides the window back down. Hide clears isVisible after
 * half a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class Promotion : MonoBehaviour {
	/// <summary>
	/// Created lazily by ShowPromotion on the scene object named "BuildSettings", and used for
	/// every later call.
	/// </summary>
	public static Promotion instance; 

	/// <summary>
	/// The image is scaled so it fills at most 95% of the screen width and of the screen height.
	/// </summary>
	private const float MAX_FILL = 0.95f;
    /// <summary>
    /// Each OnGUI call moves the window 10% of the remaining distance to its target. A gap of 1000
    /// px becomes 900, then 810, so the window slows as it arrives. OnGUI runs for several GUI
    /// events per frame, so the speed follows the event count.
    /// </summary>
    private const float EASING = 0.1f;

	/// <summary>
	/// Base64 image data, decoded into closeImage and confirmImage by Init.
	/// </summary>
	private const string CLOSE_BUTTON = "iVBORw0KGgoAAAANSUhEUgAAAEYAAABGCAMAAABG8BK2AAACWFBMVEUAAAD///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////+BCwuEDAyMDg6YEhKSEBCwGBiVERGLDg6CCwueExOQDw+tFxeHDQ2IDQ2GDAyzGRmFDAyrFha3GhqcExOaEhKJDQ2nFRWREBCODg67GxumFRWuFxebExOUEBCdExOyGBiXERHr6uqkFBS1GRmiFBShExOXEhKgExO2Ghq8nZ2XGBibUVGjFBSpFRX4+Pj++/udQkL89/fJubnvjY2fGRmWJiaKGxvu29vVqammbW25GhqGFBT5n5/nf3/md3fhbm7ba2unU1PHUFCaOjq1LCyoJia6JCSiISGTFxf09PT15+fQYGDJV1fSVFS+RUWYNTWrMTGiKiqQJyeYHx+aGRn27e3mzMzes7O2oqL4nJz1mJjzk5O6dXXbcXHAZ2fXYGC+Tk7BPDyxNzfANDSnHR368vLWsbHZk5OxiorSamqzZmbdZWWtXV2TQ0PJQUG2QEC7LS2zIiK9GxuQGxvy4+Po0dHUzMzSycnlt7fDqanNnp61lpbFjY3ChITieHi0bm6aT0+iSkq4NTWuJCT6+vrz8/Pk5OTw3d3x09PmwsLiqKjVl5fLl5fqh4e7f3/PenrEbm6jaWmxT0+pPT2OISHj4eHT09PWy8vDsrLhq6vcp6fgm5vNiYnRhYWpSkqNNzdAQ8a1AAAAJ3RSTlMA/sY0yTHxeWdeTtjSO/XgkyPN6Nu8iIV+blQbBqE/L+nkr5xHKBcuFJPGAAAHJ0lEQVRYw5XYd1cTQRQF8ITYsGLvvbyQxEBCCDXFKBEiYlc0NEWkg0pR7L333nvvvff6tbwzs7uTNYJw//B4co6/8+6b3WRdQ1vpGxs3cEAXo7F3n5iRQ00jDB0OiG4x9Fc6de3VQWNIH/pnusS1XxrVk3iMj5+9rtpbl55et7/q6Pcni4mnT/d2IcMHE8vqZ0fP1O1t2l2+Aik/3nTqTF3j4SeiXOf/K0MJOfi18eypivDy5dvLQBwvX1HG/l7eVNd8eDUhMf+BevE+V2rO7t62fPvxU3Wz09OXTeGpO7U7vHxr+ZmzhxexHQ1rS+luJKKne2oqtm7fvT9lesoMMCDOncMf6emz9zeFl6/Y33yFQV1bV4awPm+A3No7derkyVHMjJSU/RVby2v2FLdVbDwRXTi9d1t4b1pSkmREBDN98uQz4a1V968QUU/TP5WRRLS5tnFbU1KayqTI3SxTmamTm7ZX3P+JYmNMrczy/H7Zyxqvd4HGzBAOFDDoxJikpLO3wvd24TLq0fmfezl8IHzrQAAMxlGWAwcQDGUYMBg2bfe2mj1wOkWdEZvlQFlDKKQychxEKBqzwFsVrtmFXoP0Si8j20u4YWZuKABHLEdxAAHhCu8ExusNNG+795qIYnVMT5xRfVnDrJm58/k40gHEk6LOwoYBE2oOH/gGx6S/Aw6+r6pwODgTiGDgiECJYAKB0PzGioKLRP2kMhzqrn1lBQ7HLNFKcSTEEalwJndn4z6sWd7wg3EH1IZrM4KMmc8dJnEHEA83GK4pMw+8vPcDp659vxDRu6OnM8GoTmjW+nUFXj6QlqQAPgswxcuVWY7asvqNRN3kfjfX77RmTstQmdCGIzkPL1frnKSCI49WXboznykK42jYt4vIKJS+2G9LQ63VOk0dJ7dwCSE58wIoAYklrWAOIQuX5gY0JViwM3MTDl29fkvmHs22YhzhzJwLhWUVc0TSCrYQcedObkhVMqY1rn2jHlYfbKZqnz3Pmim2M2vadVKSkx9I4xBm0T6rzpVM/c56HNZw0Wn13J12uzaO4+QiUoJeIZx9mheKlqsOTcm0NtRuFkvuhk5rT2dJJ/iWZNDLu8CLRjKXgjM1xVq/B0uOARNDdGxPni0LDLaM0wqefECI7BUQs8hpoKhMdlULbkcwOLHCZhsYOHw9QexG52zQKTlrHBGKvTmrmGgiW02x87RPcXivDHZSMh/RSGbhPIeCcMW+tr6EHXksVrO+xSmcPMEEC3WOTlnKFTFLXrY9a+6+m+xrJ45ox1ofGOmweWQPXXLUWbhit9tttrUniMYZBhL9avH7nb62eslGQYawUbiSZQPznl2AA4jWtFj8TlEL8ygO6xXdKFLJ5oyvpZBorKEL0fn1lr8dQLKXbBQMckTMIhTn+pVEvQ049YTzFsURvRRIPWd58swAoo7CFedKP5GRMR5PQoJwlIEAIdPWf9IxSx3CEAhG4YrfYmFMb6IiMOo80smMnibjH4rfwkvh/i5MZo6ch0NWqcjdZGiInMWCFfc3dCLKd8HhvZSBIGXPVa9d3X2aqRlAhJJQTdSTPQAcc7nkPMKxy3PS98qMUhIqiQayn6gXbulwSCrRvawCYYWE4tlBFGcwEW2KT3W7kiMgm2wU3SubGRLxJF9j31sjiBYXpYp5FMennyVnib6XXSpgkl2b+C8wdlwZn6rOA8hp/8/3jU0iUM4vIsL/A7oS3UiMRy8Vcv5eqLsbs7P09+kcuzZJssvlrhSPOb2ILibCEcXg+N7q7sY8XEu6+/Sy1a+OAiX1hfJUipuzWjgC8ut+GfKciC1yW1ftEnGnlq4m4s9ucWhlNnNITGT/IhvZnRbE75O9Fp50MoNPkhofX6k+DKDVhdJIx1L4WW2ENYj40Ev5zKYqbijxh7Qn7T5sHOEIyKL+hmN8FqzC4kQvRYGhjBKfmI8FTNIeHxdVmyMgd8JK/kThS/BwRlgr+ROFzcMMBUksLRY/dgi/dA5BkZLb4/uwbqUlWZcE23l85nFrRqLZjBuhy2iV6Yxx8qXDIJfH43GJCMTFr3MPG0QqRTimYQoifoCLi8waJCTErY8gVAMpIRpgkOmMa2dzvOpISnCI8s8FAUPkNhFNMERkGBG9MusdQDJRCHJ3MdFggy5dsZ4TUpGWjBBk1mzU/tOgW8/iu+YOpOgxUX/T38zonnBOtF9ZU0xEowxRMY1Brx3tVe5uJPmArnd6EFFJabuU29iuUa/IY4+Bs2lNO9ZSQthL668ZBhEWdLOobaR0x2rCGZkMrSeWkI3H2lLysVt2vbQZUydizW4XtTJJ5aFFhDtgguF/6Y5No9qhY+uiVlJ5bSOJNwvtSTcjsRiLS26eyF9Xmmgu/VBd+eraReVxOWa0oZ2J7UetpEfXSYYOZDh7JxX9VqqzoeOZGDtoXL+xvfGKrH+PgXHd2npH9gfPCXhT9oVtQwAAAABJRU5ErkJggg==";
	private const string CONFIRM_BUTTON = "iVBORw0KGgoAAAANSUhEUgAAAEYAAABGCAMAAABG8BK2AAACBFBMVEUAAAD///7///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////92wSqN1R6L0x+O1h2J0iCH0CGP1xyQ2ByFziKEzSOByyRotjKT2huS2Rt1wCxzvixzvi13wipyvS2L1B+M1B54wymI0SFwvC16xClmtDNwvC5vuy96xChtuS97xihsuTB9xyd8xyeGzyJ+ySZruDGR2BxqtzF/ySZ/yiWR2RyCzCT8/vplsjTE9JTP+a6f4DrY77qz6Wet51j5/fXw+efF64e27HON0jac3jGV2imY3Sfr9uDQ667H9ZrA8ouk4FGp5U6Z2kKW2yL3/PLr+NjR6b3H6pK152+e11eT1zOP1SiJ0Cjn9dXe8cfK65q57n6x33yn4lqm40eY2jWK0S71++3l9s3N+KnL96W+4KXS8KGs2nyi1mms512MzEqh3keU1EOGyT+T1T2EzSbv+uDi8dbe873H5LPW77DO66XJ9qC/5Y+874C24n6v3nCq32OKxmN2u0xstj6S2CG/4pu025e663uRyWqv6WGEw1iU0FV2vj2FzSqk0oqczn2f0nae3kt0vjJ9xi55wy2h0X9otDfouZwUAAAAJXRSTlMA/sfSL/JJVMuTfl7h2Xk8CrKicGhBM96dJR4B6eXAhzUWizmJrTbdWAAABPpJREFUWMOU1VtP2mAcx3FO4mE6z9sSNcZtv6jzlNQrF1+AiReGtKVFDu2kpR0BAYVwEAgJYUFDHEO5IDFe+jrXSqAt4VA+d88f+KZ96JNahlhwzizaJwBYN6aWVhxrlvGtOTft6GFbdowXcdrQ38am+dLkOt55ahEmwxOKQChaClvxzu40FVmdgirvDcmETGfY8muZDWUCBMEzpQeovm6NjDhsUDx4aSLANoIURdWDJBksUlSB9IV4IlT6DcC6vDDifqwAXF6CCJEUpfwwQLTJNJuqU1QjQPCPUMytDqvMqJFkQGbqhQarJIxohqSEEMHmoZgcfkPhDM8USZYn+qJ9RTJDMHcApgdUPtkBuHm6XmCPB5NT1ItMhwEs9q+sA1bvMVvw8cdDZcggLZcGdBx2wBXlhSB9MVK5+Hrh7d+xKRWWCwrcuQmVgu/c229/PgLWKCf4WgemBEjmQO186HleAHgDQebALFnwnZcAOA0bMwHUWiSzbx4XfG3dABtbxo0Jc4xvfxwcSWcvgRndfw24RFFo7Y4lS3JpAA79xbi5YnZ3TOXGbg2w6fbXVXkRt8cmVETd6ZoFIrRve3xxYTsJzLYr88BlPMX9NCcb0y3EdPwSWLWopoFINnpiTtTlqeiWqZMI8MWimgAqqdiOKS8AHiRtXZYkwKpWvgHhWNRcxQuVJ90dxFM7ecDZPk3JdOyHGRG0ebLdUTT+D/iuZKaAZtNUJYmOcLwzi4kiYFfesIArnj414S80UneaPvUAC+pBuIlJeyOdXkFT0+biXh6YtywDybfE6MojNPmc9sGbepUrliXgWTozSDw9n/VIuKF5zJ1p/LEnYFo9ltfSod7ZLeDOGUaJW33l0EBqAovqgapWDfMrKG6qgyruhDFTvQZs6jOc8x/pRPDu7rk78RsrR0b+P8CcxQrc6zNNdEQ63/ulr9wf9chVgc//O6+7n7ShMAzgLYgfQ8QgzoEL+8rDNUvcMDFzzinGRQ3dBQlNvGjvuiZcsKU3XhAIgThCFuICBEMAdVG3f3Kconigp5X2d9dePDnnPc153+oxF8mhkoKhX/r74yweyKfJcaclEkM2FXuggfIzE4sdfwMVnIwZ6ZvyASXq3YUMivCjJlJPZzGWDDDLRYDMEa0GM9oRUwaIkEvr7HCElgZT7ZBNIxeXF5D3R5EDNlAK+yZawAIXAqTEOBnj+ELCTIrcW6sAX94bk9AUjBDye6ZEIKz3ut87BsUsKCeZHVPFQYsJAvK20U2KWkt321weCPRjQoB4s8mgCRhIFzYtpO6mnBWgsMHSlUBIxQ0LZQF4dTcMy3GmW5XUpRy3kiffMBEG0uUo023rROpGrcQrw8nNDahRh/KkaQ4sAyisOVJWgCA1hmbX3jmRI73u3qIHyL93oCiQHjXkBZTium3XFXJMFDcg9j7YtFUF8JKj+HlAvd6yZf3SOKZPA8h9suWPALxm/di1PtvQFkibM3hG1rM7MbIW3xRnFACg9r5MZPdcAJ6T8rLXI3UOJtBTAbipFEN9lL8Hbx9TlwC4pjgz0zyA73XrkI4qgDQDC343+tTGR1NNUhV4ZjhrS+hLV9v/mCGdcxHUhiyEX4AQq1eNryOa7VwFzBC2ZTd0vFS9rDea/YBG/SpXEaCbn+EmFX6yAibPnJ+zJRR0YczswhvOgdWQdy7i8/C8Z94VWHq6yJn7D9RYbhOX8sCQAAAAAElFTkSuQmCC";

	private Texture2D closeImage;
	private Texture2D confirmImage;
	private Texture2D image;
	private string link;

	/// <summary>
	/// screenRect covers the whole screen for the backdrop box. imageRect and confirmImageRect use
	/// the image window's own coordinates, and closeImageRect uses the close window's.
	/// </summary>
	private Rect screenRect = new Rect();
	private Rect imageRect = new Rect();

	private Rect imageWindowRect = new Rect();
	private Rect closeWindowRect = new Rect();

	private Rect closeImageRect = new Rect();
	private Rect confirmImageRect = new Rect();

	private Vector2 targetWindowPosition = Vector2.zero;
	private Vector2 showPosition = Vector2.zero;
	private Vector2 hidePosition = Vector2.zero;

	/// <summary>
	/// Gates drawing together with isReady. Hide turns it off only after a delay.
	/// </summary>
	private bool isVisible;

	public static void ShowPromotion(string data) {
        if (instance == null)
        {
            GameObject obj = GameObject.Find("BuildSettings");
            instance = obj.gameObject.AddComponent<Promotion>();
            instance.Init();
        }
		instance.Load(data);
	}

	public void Init() {
		// LoadImage resizes the 1x1 placeholder to the decoded size, so the widths and heights
		// read below are the real ones.
		closeImage = new Texture2D(1,1);
		closeImage.LoadImage(Convert.FromBase64String(CLOSE_BUTTON));

		closeImageRect.width = closeImage.width;
		closeImageRect.height = closeImage.height;

		confirmImage = new Texture2D(1,1);
		confirmImage.LoadImage(Convert.FromBase64String(CONFIRM_BUTTON));

		confirmImageRect.width = confirmImage.width;
		confirmImageRect.height = confirmImage.height;
	}


	/// <summary>
	/// Expects a JSON object with string fields "source" (the image address), "url" (the click
	/// target) and optional "interval" in minutes. Bad JSON is logged, and nothing is shown unless
	/// both source and url are present. Each value is cast to string, so "interval" must be a JSON
	/// string such as "30".
	/// </summary>
	public void Load(string data) {
		string source = null;
		string url = null;
		string sInterval = null;

		Dictionary<string, object> result = null;
		try {
			result = JsonConvert.DeserializeObject<Dictionary<string, object>>(data);
		}
		catch(Exception e) {
			Debug.LogWarning(e);
		}

		if (result != null) {
			if (result.ContainsKey("source")) {
				source = (string)result["source"];
			}

			if (result.ContainsKey("url")) {
				url = (string)result["url"];
			}

			if (result.ContainsKey("interval")) {
				sInterval = (string)result["interval"];
			}
		}

		if (source != null && url != null) {
			int interval;
			// A missing or unparsable interval defaults to 60 minutes.
			interval = int.TryParse(sInterval, out interval) ? interval : 60;

			// Whole minutes since the stored time, truncated by the int cast. The default date
			// makes the first run always pass. With interval 60 and a last show at 10:00, the
			// check fails at 10:45 (diff 45) and passes at 11:00 (diff 60). The format with quoted
			// literals and the invariant culture matches what is written below, so the stored
			// string parses back.
			int diff = (int)(DateTime.Now - DateTime.ParseExact(PlayerPrefs.GetString("PromotionDate", "01/01/2000 00:00:00"), "MM'/'dd'/'yyyy' 'HH':'mm':'ss", CultureInfo.InvariantCulture)).TotalMinutes;
			if (diff >= interval) {
				StartCoroutine(LoadConfig(source, url));

				// The time is saved when the download starts, not when the image appears.
				PlayerPrefs.SetString("PromotionDate", DateTime.Now.ToString("MM'/'dd'/'yyyy' 'HH':'mm':'ss", CultureInfo.InvariantCulture));
			}
		}
	}

	private IEnumerator LoadConfig(String source, string url) {
		string sImage = source;
		string sLink = url;

		UnityWebRequest www = UnityWebRequestTexture.GetTexture(sImage);
		yield return www.SendWebRequest();

		image = DownloadHandlerTexture.GetContent(www);
		link = sLink;

		screenRect.width = Screen.width;
        screenRect.height = Screen.height;

        // For a 1920x1080 screen and a 1000x1000 image, min(1824/1000, 1026/1000) gives 1.026, so
        // the window is 1026x1026 and keeps the image's aspect ratio.
        var scale = Mathf.Min(Screen.width * MAX_FILL / image.width, Screen.height * MAX_FILL / image.height);

		imageWindowRect.width = image.width * scale;
        imageWindowRect.height = image.height * scale;

		imageRect.width = imageWindowRect.width;
        imageRect.height = imageWindowRect.height;

		// Centred. In the example above x = (1920-1026)/2 = 447 and y = (1080-1026)/2 = 27.
		showPosition.x = (Screen.width-imageWindowRect.width)/2;
		showPosition.y = (Screen.height-imageWindowRect.height)/2;

		hidePosition.x = showPosition.x;
		// Hidden 30 px below the bottom edge at the same x, so showing and hiding are a vertical
		// slide only.
		hidePosition.y = Screen.height + 30;

		// The window starts hidden, and Show then sets the target so OnGUI slides it up.
		imageWindowRect.x = hidePosition.x;
        imageWindowRect.y = hidePosition.y;

		// The close window keeps a fixed x, 10 px inside the image's left edge. Its y is
		// recomputed every OnGUI call so it follows the sliding image.
		closeWindowRect.x = imageWindowRect.x + 10;
		closeWindowRect.width = closeImage.width;
		closeWindowRect.height = closeImage.height;

		// Places the confirm image in the image window's bottom-right corner with a 10 px margin.
		confirmImageRect.x = imageWindowRect.width - confirmImage.width - 10;
        confirmImageRect.y = imageWindowRect.height - confirmImage.height - 10;

		Show();	
	}

	public bool isReady {
		get {
			return (image != null);
		}
	}

	private void OnGUI() {
		if (isReady && isVisible) {
			// Eases only y toward the target, since the show and hide positions share the same x.
			imageWindowRect.y += (targetWindowPosition.y - imageWindowRect.y) * EASING;
			GUI.Box(screenRect, GUIContent.none);
			GUI.Window(0, imageWindowRect, ImageWindow, string.Empty, GUIStyle.none);
			// Keeps the close button 10 px above the image's bottom edge, in its bottom-left
			// corner.
			closeWindowRect.y = imageWindowRect.yMax - closeWindowRect.height - 10;
            GUI.Window(1, closeWindowRect, CloseWindow, closeImage, GUIStyle.none);
			// Keeps window 1 above window 0, so the close button's click area sits above the
			// image's full-size button.
			GUI.BringWindowToFront(1);
		}
	}

	private void ImageWindow(int windowId)
	{
		GUI.DrawTexture(imageRect, image, ScaleMode.ScaleToFit);
		// An invisible button over the whole image: a click anywhere on it opens the link and
		// starts hiding.
		if (GUI.Button(imageRect, string.Empty, GUIStyle.none)) {
			Application.OpenURL(link);
            Hide();      
        }
		// Drawn after the button and inside its area, so a click on it counts as a click on the
		// image.
		GUI.DrawTexture(confirmImageRect, confirmImage);
	}

	private void CloseWindow(int windowId) {		
		if (GUI.Button(closeImageRect, string.Empty, GUIStyle.none)) {
            Hide();
        }
	}

	public void Show() {
		targetWindowPosition = showPosition;
		isVisible = true;
	}

	/// <summary>
	/// The window eases back down while isVisible stays true. After 0.5 s DisVisible stops the
	/// drawing, even if the slide has not finished.
	/// </summary>
	public void Hide() {
		targetWindowPosition = hidePosition;
        StartCoroutine(DisVisible());
	}

	IEnumerator DisVisible() {
        yield return new WaitForSeconds(0.5f);
        isVisible = false;
    }
}
