/*
 * Scrolls a system notification leftward from x = maxX, fetches new text whenever none is showing,
 * and opens any URL clicked in it.
 */
using UnityEngine;

public class NoticeMsg : MonoBehaviour 
{
	UILabel label;
    string text;
	public float v;

	int maxX= 650;
	int minX;

	void Start () {
		label = GetComponent<UILabel>();
		label.text=string.Empty;
		minX = -(maxX + label.width);
		this.transform.localPosition = new Vector3(maxX,0,0);
		UIEventListener.Get(label.gameObject).onClick = OnClickURL;
	}
	
	void Update() {
		// While TutorialID is 100, the text is cleared every frame and nothing scrolls.
		if(TutorialManager.Instance.TutorialID == 100){
			text = string.Empty;
			label.text=string.Empty;
		}
		else if(string.IsNullOrEmpty(text))
		{
			label.text = text = ServerData.GetSystemNotification();
			// minX depends on the label width, so it is recomputed after new text; for example,
			// maxX 650 and width 300 give -950.
			minX = -(maxX + label.width);
		}

		if(string.IsNullOrEmpty(text)) return;

	    this.transform.Translate(Vector3.left * v * Time.deltaTime);

	    // Past minX, the text is cleared and the label returns to maxX, so the next frame fetches
	    // a fresh notification.
	    if (this.transform.localPosition.x < minX)
	    {
	        label.text = text = string.Empty;
			this.transform.localPosition = new Vector3(maxX,0,0);
	    }	
	}

	void OnClickURL(GameObject go){
       string url = label.GetUrlAtPosition(UICamera.lastWorldPosition);
		if(string.IsNullOrEmpty(url)) return;
        Application.OpenURL(url);
    }
}
