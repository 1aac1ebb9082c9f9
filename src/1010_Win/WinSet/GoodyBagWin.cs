/*
 * Shows gift pack offers in a scroll view: an optional newbie pack cell first, then one pooled
 * cell per active goody bag config. Each cell gets that bag's entry from the player's activity
 * data under key 17. The template cell and the newbie cell are created from Resources on the first
 * refresh. The list rebuilds on activity notifications while enabled, and OnHide tears the pool
 * down so the next refresh starts fresh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class GoodyBagWin : GoodyTab 
{	
	private NewbiePackCell newbieCell = null;
	private GoodyBagCell goodyCell = null;
	private ListContainer<GoodyBagCell> cell_container = null;

	public UIScrollView scrollview = null;
	public UIGrid grid = null;

	private void Awake() 
	{
		grid.onCustomSort = delegate(Transform a, Transform b)
		{
			// The newbie cell is found by name, which Unity's instantiated "(Clone)" name still
			// contains, and it sorts first; the other cells sort by id.
			bool na = a.name.Contains("NewbieCell");
			bool nb = b.name.Contains("NewbieCell");
			
			if (na) return (nb) ? 0 : -1;
			if (nb) return 1;

			GoodyBagCell ca = a.GetComponent<GoodyBagCell>();
			GoodyBagCell cb = b.GetComponent<GoodyBagCell>();
			
			return ca.id.CompareTo(cb.id);
		};
	}

	public override void Refresh ()
	{
		RefreshScrollview();
	}

	private void OnEnable() 
	{
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ACTIVITY, OnActivityChanged);
	}

	private void OnDisable() 
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ACTIVITY, OnActivityChanged);
	}

	private void RefreshScrollview()
	{
		if (goodyCell == null)
		{
			GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/GoodyBagCell")) as GameObject;
			goodyCell = go.GetComponent<GoodyBagCell>();
			goodyCell.transform.SetParent(scrollview.transform);
			goodyCell.transform.localScale = Vector3.one;
		}

		if (cell_container == null)
		{
			// The freshly instantiated GoodyBagCell serves as the pool's template.
			cell_container = new ListContainer<GoodyBagCell>(goodyCell, false);
		}

		if (Singleton<PlayerData>.Instance.CanNewhandPack())
		{
			if (newbieCell == null)
			{
				GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/NewbieCell")) as GameObject;
				newbieCell = go.GetComponent<NewbiePackCell>();
				newbieCell.transform.SetParent(scrollview.transform);
				newbieCell.transform.localScale = Vector3.one;
			}
			newbieCell.gameObject.SetActive(true);
			newbieCell.Initial();
		}
		else if (newbieCell != null)
		{
			newbieCell.gameObject.SetActive(false);
		}

		Dictionary<string, object> activity_info = null;
		// Per-bag state comes from activity entry 17, keyed by config id; a bag with no entry gets
		// a null info.
		if (Singleton<PlayerData>.Instance.activity.ContainsKey(17.ToString()))
		{
			activity_info = DataParser.ToObject< Dictionary<string, object> >(Singleton<PlayerData>.Instance.activity[17.ToString()]);
		}

		cell_container.Reset();
		
		GoodyBagConfig[] cfgArray = Grid.GetGoodyBagConfig();
		for (int i = 0; i < cfgArray.Length;++i)
		{
			// Only configs whose active value is 1 get a cell.
			if (cfgArray[i].active != 1)
				continue;

			GoodyBagCell cell = cell_container.GetObject();
			cell_container.MoveNext();

			Dictionary<string, object> info = null;
			if (activity_info != null && activity_info.ContainsKey(cfgArray[i].id.ToString()))
			{
				info = DataParser.ToObject< Dictionary<string, object> >(activity_info[cfgArray[i].id.ToString()]);
			}

			cell.Initial(cfgArray[i], null, info);
			cell.gameObject.SetActive(true);
		}

		cell_container.UnifyRest(MoveAway);

		grid.Reposition();
		scrollview.ResetPosition();
	}

	public override void OnHide()
	{
		base.OnHide();
		if (cell_container != null)
		{
			cell_container.Clear();
			cell_container = null;
		}

		if (goodyCell != null)
		{
			// The template reference is only dropped, not destroyed, whereas the newbie cell below
			// is destroyed.
			goodyCell = null;
		}

		if (newbieCell != null)
		{
			GameObject.Destroy(newbieCell.gameObject);
			newbieCell = null;
		}
	}
	
	private void MoveAway(MonoBehaviour unused)
	{
		unused.gameObject.SetActive(false);
	}

	private void OnActivityChanged(Notification no)
	{
		if (no.id != NotificationID.ACTIVITY) return;

		RefreshScrollview();
	}
}
