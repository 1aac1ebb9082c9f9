/*
 * Runs a page stack for the UI: one full-screen current page, plus a stack of popups shown over
 * it. The static Root helpers, the buttons and the subview calls all go through the single root
 * instance. Cmd sends each command to SwitchTo, SwitchBack, PopUp or PopDown. These load pages by
 * name through GetPage and play the transition. They then call a method named in the command
 * string on the target page and send VIEW_BRING_TO_FRONT with the top page and its top subview.
 */
using UnityEngine;
using System.Collections.Generic;

public class MyPage : MonoBehaviour
{
	/// <summary>
	/// The static helpers forward to this instance. GetPage parents loaded pages under it, and
	/// SwitchTo uses it when the name is empty.
	/// </summary>
	public static MyPage root;

	public SwitchTransitionType SwitchTransitionIn = SwitchTransitionType.None;
	public SwitchTransitionType SwitchTransitionOut = SwitchTransitionType.None;

	public PopupTransitionType PopupTransitionIn = PopupTransitionType.None;
	public PopupTransitionType PopupTransitionOut = PopupTransitionType.None;

	public MyPage currentPage;
	/// <summary>
	/// GetPage looks a name up here before it loads a prefab from Resources.
	/// </summary>
	public Dictionary<string, GameObject> pages = new Dictionary<string, GameObject>();

	/// <summary>
	/// The top of the stack is the visible popup, and _getTopPage and the notifications treat it as
	/// the front view.
	/// </summary>
	public Stack<MyPage> popups = new Stack<MyPage>();
	public MyPage currentPopup
	{
		get
		{
			return popups.Count == 0 ? null : popups.Peek();
		}
	}

	/// <summary>
	/// These are set on a page when it is switched to. SwitchBack goes to the current page's prev
	/// and re-runs prev's own mycmd on it.
	/// </summary>
	private MyPage prev;
	private string mycmd;

	private MySubview subview;

	public static GameObject RootCmd(CmdType type, string cmd = "")
	{
		return root.Cmd(type, cmd);
	}

	public static GameObject RootSwitchTo(string cmd)
	{
		return root.Cmd(CmdType.SwitchTo, cmd);
	}

	public static GameObject RootSwitchBack()
	{
		return root.Cmd(CmdType.SwitchBack, string.Empty);
	}

	public static GameObject RootPopUp(string cmd)
	{
		return root.Cmd(CmdType.PopUp, cmd);
	}

	public static GameObject RootPopDown(string cmd = "") {
		return root.Cmd(CmdType.PopDown, cmd);
	}

	public static bool HasPopup() {
		return root.popups.Count > 0;
	}

	/// <summary>
	/// Matches by object name at any depth of the stack, not only the top.
	/// </summary>
	public static bool HasPopup(string name) {
		foreach (MyPage popup in root.popups)
        {
			if (popup.name.Equals(name))
            {
				return true;
            }
        }

		return false;
	}

	public static void RootPopClear()
	{
		root.PopClear();

		FriendList fl = HUD.instance.FindObject<FriendList>();
		fl.CloseView();
	}

	/// <summary>
	/// Acts only when the front page (the top popup, or else the current page) has this name. It
	/// then notifies with the new top subview.
	/// </summary>
	public static void RegisterSubview(string viewName, string subviewName)
    {
        MyPage mypage = _getTopPage();
        if (mypage != null && mypage.name.Equals(viewName))
        {
            mypage.subview.Push(subviewName);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_BRING_TO_FRONT, mypage.gameObject.name, mypage.subview.Peek());
        }
    }

    /// <summary>
    /// Pop then push, so the subview depth stays the same and only the top entry changes.
    /// </summary>
    public static void ReplaceSubview(string viewName, string subviewName)
    {
        MyPage mypage = _getTopPage();
        if (mypage != null && mypage.name.Equals(viewName))
        {
            mypage.subview.Pop();
            mypage.subview.Push(subviewName);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_BRING_TO_FRONT, mypage.gameObject.name, mypage.subview.Peek());
        }
    }
	
    public static void UnregisterSubview(string viewName)
    {
        MyPage mypage = _getTopPage();
        if (mypage != null && mypage.name.Equals(viewName))
        {
            mypage.subview.Pop();
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_BRING_TO_FRONT, mypage.gameObject.name, mypage.subview.Peek());
        }
    }

    private static MyPage _getTopPage()
    {
        if (root.popups.Count > 0)
        {
            return root.popups.Peek();
        }
        return root.currentPage;
    }

	private void Awake()
	{
        subview = new MySubview();
	}

	/// <summary>
	/// Each branch is an independent if. A type that matches none of them returns null.
	/// </summary>
	public GameObject Cmd(CmdType type, string cmd) 
	{
		GameObject go = null;

		if (type == CmdType.SwitchTo)
		{
			go = SwitchTo(cmd);
		}

		if (type == CmdType.SwitchBack) 
		{
			go = SwitchBack();
		}

		if (type == CmdType.PopUp) 
		{
			go = Popup(cmd);
		}

		if (type == CmdType.PopDown) 
		{
			go = PopDown(cmd);
		}
		return go;		
	}

	/// <summary>
	/// Commands have the form "Page/Method/Param". For example, "Shop/Open/gems" loads Shop, pops
	/// it up, calls Open("gems") on it and pushes it.
	/// </summary>
	private GameObject Popup(string str)
    {
		string name = str.Split('/')[0];
		MyPage go = GetPage(name);		
		MyPagePopuper.Popup(go, PopupTransitionIn);
		ExecCmd(go, str);

		popups.Push(go);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_BRING_TO_FRONT, name, go.subview.Peek());

		return go.gameObject;				
	}

	private GameObject PopDown(string cmd)
	{
		if (popups.Count <= 0) {
			return null;
		}

		bool triggerNotification = false;
		// Taking out a popup buried under others leaves the front view as it was, so no
		// notification is sent then.
		if (string.IsNullOrEmpty(cmd) || popups.Peek().gameObject.name.Equals(cmd)) {
			triggerNotification = true;
		}

		MyPage mpage = null;

		if (string.IsNullOrEmpty(cmd)) {
			// Pop the top-most one
			mpage = popups.Pop();
		} else {
			// Removes only the first match counted from the top. Popping into tmpStack and back
			// restores the order of the rest. With stack A,B,C (C on top) and cmd "B", tmpStack
			// gets C then A, and the refill gives A,C with C on top.
			Stack<MyPage> tmpStack = new Stack<MyPage>();
			while (popups.Count > 0)
			{
				MyPage go = popups.Pop();

				if (mpage == null && go.gameObject.name.Equals(cmd)) 
				{
					mpage = go;				
				}
 				else
				{
					tmpStack.Push(go);
				}
			}

			// push back to original stack
			while (tmpStack.Count > 0)
			{
				popups.Push(tmpStack.Pop());
			}			
		}

		MyPagePopuper.Popdown(mpage, PopupTransitionOut);

		if (triggerNotification) {
			NotifyCurrentView();
		}

		return mpage == null ? null : mpage.gameObject;
	}

    public void NotifyCurrentView()
    {
        if (popups.Count > 0)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_BRING_TO_FRONT, popups.Peek().gameObject.name, popups.Peek().subview.Peek());
        }
        else
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_BRING_TO_FRONT, currentPage.gameObject.name, currentPage.subview.Peek());
        }
    }

	/// <summary>
	/// The notification goes out before the stack empties, naming the current page as the front
	/// view once every popup is gone.
	/// </summary>
	void PopClear() {
		// notify back to current view first
		if (popups.Count > 0)
        {
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_BRING_TO_FRONT, currentPage.gameObject.name, currentPage.subview.Peek());            
        }

		while (popups.Count > 0) {
			MyPagePopuper.Popdown(popups.Pop(), PopupTransitionOut);
		}
	}

	public void ClearSubview()
    {
        subview.Clear();
    }

	private GameObject SwitchTo(string str)
	{
		string name = str.Split('/')[0];
		// An empty page name, as in "" or "/Refresh", addresses the root page.
		MyPage go = (name == string.Empty) ? root : GetPage(name);
		
		// Switching to the page already shown, or to root, plays no transition and leaves prev as
		// it was, but the command still runs.
		if (go != currentPage && go != root)
		{			
			go.prev = currentPage;
			go.mycmd = str;
			
			MyPage _target = currentPage;
			currentPage = go;
			
			MyPageSwitcher.Switch(_target, go, SwitchTransitionIn);
		}
		
		ExecCmd(go, str);

		Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_BRING_TO_FRONT, currentPage.gameObject.name, currentPage.subview.Peek());

		return go.gameObject;
	}
	
	private GameObject SwitchBack()
	{
		if (currentPage == null || currentPage.prev == null) {
			return null;
		}

		string str = currentPage.prev.mycmd;				
		
		MyPage go = currentPage.prev;
		MyPageSwitcher.Switch(currentPage, go, SwitchTransitionOut);
		
		ExecCmd(go, str);		
		currentPage = go;

		Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_BRING_TO_FRONT, currentPage.gameObject.name, currentPage.subview.Peek());

		return go.gameObject;		
	}
	
	/// <summary>
	/// Segment 1 is the method name and segment 2 its string argument, and any later segments are
	/// ignored. "Shop" calls nothing, and "Shop/Open" calls Open("").
	/// </summary>
	private void ExecCmd(MyPage go, string str)
	{
		string[] words = str.Split('/');
		string funName = (words.Length > 1) ? words[1] : string.Empty;
		string param = (words.Length > 2) ? words[2] : string.Empty;
		
		if (funName != string.Empty) 
		{
			go.SendMessage(funName, param, SendMessageOptions.DontRequireReceiver);			
		}
	}

	private MyPage GetPage(string name)
	{        
        //Find in existing pages
        GameObject go = null;
        if (pages.ContainsKey(name))
        {
         	go = pages[name];   
        }
        
        //Not existing, load one
        if (go == null)
         {         		
            go = Resources.Load<GameObject>(name);
			if (go != null) {
				// Deactivating the prefab before Instantiate makes the clone start inactive.
				// Renaming the clone to the requested name keeps name matches in HasPopup and
				// PopDown working.
				go.SetActive(false);
				go = Instantiate (go) as GameObject;
				go.name = name;
				// Passing false keeps the prefab's local layout under root instead of keeping its
				// world position.
				go.transform.SetParent(MyPage.root.transform, false);
			}            
        }

        if (go == null) {
            return null;
        }

		MyPage cmp = go.GetComponent<MyPage>();
		if (cmp == null)
		{
			cmp = go.AddComponent<MyPage>();
		}
		return cmp;
	}
}
