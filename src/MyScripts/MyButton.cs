/*
 * Turns a left click on this object's 3D or 2D collider into a page command. The command goes to
 * the root page, or to the nearest MyPage above this object when rootCmd is off. The camera used
 * for the hit tests is chosen once in Awake.
 */
using UnityEngine;

public class MyButton : MonoBehaviour {

	public CmdType type;

	private Camera cam;

	public bool rootCmd = true;
	public string cmd = string.Empty;

	private void Awake()
	{
		// Takes the first camera found under the nearest ancestor that has one, and falls back to
		// the main camera.
		for(var t = transform.parent; t != null; t=t.parent) 
		{
			cam = t.GetComponentInChildren<Camera>();
			if (cam != null)
				break;            
        }
        if (cam == null) {
            cam = Camera.main;
        }
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(0)) {
			Ray ray = cam.ScreenPointToRay(Input.mousePosition);
			RaycastHit[] hits = Physics.RaycastAll(ray);
			foreach(RaycastHit hit in hits) {
				if (hit.collider == GetComponent<Collider>()) {
					onClick();
					break;
				}
			}

			// A zero direction makes this 2D cast a point test at the cursor's world position.
			RaycastHit2D[] hits2d = Physics2D.RaycastAll(cam.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
			foreach(RaycastHit2D hit2d in hits2d) {
				if (hit2d.collider == GetComponent<Collider2D>()) {
					onClick();
					break;
				}
			}
		}
	}

	void onClick() {
		if (rootCmd) {
			MyPage.RootCmd(type, cmd);
		} else {
			MyPage parent = GetComponentInParent<MyPage>();
			parent.Cmd(type, cmd);
		}
	}
}
