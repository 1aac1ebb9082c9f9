/*
 * Collects equipment passed to AddItem, together with its SelectIcon, into a list of cells showing
 * the essence each item yields, with a running total in the title. On confirm all item ids go to
 * the server. item_list and icon_list are parallel, so the same index holds an item and the icon
 * marked selected for it. Adding an item already in the list removes it, and removing the last
 * item closes the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PackageDecompose : MonoBehaviour
{
	public UILabel title_txt;

	public UIGrid grid;

	public UIScrollView scrollView;

	public DecomposeCell cell;

	public UIButton confirm_btn;

	public UIButton cancel_btn;

	private ListContainer<DecomposeCell> cell_container = null;

	private List<ItemInfo> item_list = new List<ItemInfo>();

	private List<SelectIcon> icon_list = new List<SelectIcon>();

	/// <summary>
	/// Total essence of the listed items; Show resets it, and AddItem and RemoveItem adjust it.
	/// </summary>
	private int _essence = 0;

	private void Awake()
	{
		cell_container = new ListContainer<DecomposeCell>(cell, true);
		confirm_btn.onClick.Add(new EventDelegate(OnClickConfirm));
		cancel_btn.onClick.Add(new EventDelegate(OnClickCancel));
	}

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void OnClickConfirm()
	{
		List<string> ids = new List<string>();
		foreach (ItemInfo item in item_list)
		{
			ids.Add(item.id);
		}
		// On success the panel hides, other views are notified and a sound plays.
		WebSocketClient.instance.EquipDecompose(ids, delegate(bool b)
		{
			if (b)
			{
				OnClickCancel();
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.USE_ITEM_IN_SUBVIEW);
				SoundManager.PlaySFX("Sounds/sfx/battle_loot");
				return true;
			}
			return false;
		});
	}

	public void OnClickCancel()
	{
		Hide();
	}

	/// <summary>
	/// Deselects every icon and empties both lists; Show, not this method, resets _essence.
	/// </summary>
	public void Hide()
	{
		foreach (SelectIcon icon in icon_list)
		{
			icon.isSelect = false;
		}
		item_list.Clear();
		icon_list.Clear();
		base.gameObject.SetActive(value: false);
	}

	public void Show()
	{
		item_list.Clear();
		icon_list.Clear();
		_essence = 0;
		base.gameObject.SetActive(value: true);
		cell_container.Reset();
		cell_container.UnifyRest(MyUtils.MoveAway);
		grid.Reposition();
		scrollView.SetDragAmount(1f, -1f, disableDrag: false);
	}

	public void AddItem(ItemInfo item, SelectIcon icon)
	{
		// Only "equipment" items are handled; any other type is ignored.
		if (!(item.type != "equipment"))
		{
			if (item_list.Contains(item))
			{
				RemoveItem(item);
				return;
			}
			EquipmentEffectData config = Singleton<EquipmentConfig>.Instance.GetConfig(item.item);
			float decomposeFactor = Grid.GetGameConfig("equip_decompose_factor", 0.7f);
			// Essence per item is the config essence times equip_compose_factor raised to the
			// item's level, times equip_decompose_factor, truncated. Example: essence 10 at level
			// 2 with the defaults 3 and 0.7 gives 10 × 9 × 0.7 = 63.
			float rawEssence = ((int)config.essence * Mathf.Pow(Grid.GetGameConfig("equip_compose_factor", 3), item.level) * decomposeFactor);
			int essence = (int)rawEssence;
			_essence += essence;
			title_txt.text = Localization.Format("equipment-confirm-decompose", "(s)" + _essence);
			icon.isSelect = true;
			item_list.Add(item);
			icon_list.Add(icon);
			DecomposeCell decomposeCell = cell_container.GetObject();
			cell_container.MoveNext();
			decomposeCell.Init(item, essence);
			// Removing before adding leaves a single handler on a cell reused from the container.
			UIEventListener.Get(decomposeCell.gameObject).onClick -= OnClickCell;
			UIEventListener.Get(decomposeCell.gameObject).onClick += OnClickCell;
			grid.Reposition();
			scrollView.panel.ResetAnchors();
			scrollView.panel.UpdateAnchors();
			if (item_list.Count <= 1)
			{
				scrollView.ResetPosition();
			}
			else
			{
				scrollView.SetDragAmount(1f, -1f, disableDrag: false);
			}
		}
	}

	private void RemoveItem(ItemInfo item)
	{
		// Removing the only item closes the whole panel through OnClickCancel instead.
		if (item_list.Count == 1)
		{
			OnClickCancel();
			return;
		}
		int index = item_list.IndexOf(item);
		icon_list[index].isSelect = false;
		item_list.RemoveAt(index);
		icon_list.RemoveAt(index);
		DecomposeCell decomposeCell = cell_container.Find((DecomposeCell b) => b.id.Equals(item.id));
		if (decomposeCell != null)
		{
			// Clearing the id keeps the freed cell from matching later Find calls by id.
			decomposeCell.id = string.Empty;
			cell_container.FreeObject(decomposeCell);
			grid.Reposition();
			scrollView.RestrictWithinBounds(instant: true);
		}
		EquipmentEffectData config = Singleton<EquipmentConfig>.Instance.GetConfig(item.item);
		float decomposeFactor = Grid.GetGameConfig("equip_decompose_factor", 0.7f);
		// Uses the same formula as AddItem, so the total drops by exactly what this item added.
		float rawEssence = ((int)config.essence * Mathf.Pow(Grid.GetGameConfig("equip_compose_factor", 3), item.level) * decomposeFactor);
		int essence = (int)rawEssence;
		_essence -= essence;
		title_txt.text = Localization.Format("equipment-confirm-decompose", "(s)" + _essence);
	}

	private void OnClickCell(GameObject go)
	{
		string id = go.GetComponent<DecomposeCell>().id;
		ItemInfo item = item_list.Find((ItemInfo m) => m.id == id);
		if (item != null)
		{
			RemoveItem(item);
		}
	}
}
