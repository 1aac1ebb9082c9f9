/*
 * Runs the equipment editor for one hero: the slots, a grid of equipment that can be equipped, and
 * details for the selected slot's item. Edits are staged in newEquipmentDic and compared with the
 * snapshot oldEquipmentDic that Initial takes. Clicking a grid icon puts it in the current slot
 * with a fly-in tween, and a coroutine then rolls the choice back if a type limit is exceeded. The
 * server is only contacted on exit, and only when the staged map differs from the snapshot. While
 * inAnim is set, clicks are ignored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

public class EquipmentBag : MonoBehaviour
{
	public UISprite spr_selected;
	public EquipPos[] equipPosList;
	public IconBase cur_icon;
	public UILabel lbl_description;
	public UIButton btn_upgrade;
	public UIButton btn_unload;
	public UIScrollView scrollview;
	public IconBase equipmentIcon;
	public UIWidget drag;

	public Transform cover;

	public UIButton btn_exit;
	public EquipmentUpgradeWin equip_upgrade_view;

	private ListContainer<IconBase> cell_container;
	private Dictionary<GameObject, ItemInfo> icon_index_dic = new Dictionary<GameObject, ItemInfo>();
	private int heroID;
	private string curPos;
	private Dictionary<string,string> oldEquipmentDic = new Dictionary<string, string>(); // 布阵界面所见装备状态
	private Dictionary<string,string> newEquipmentDic = new Dictionary<string, string>();	// 装备界面所见装备状态
	/// <summary>
	/// These are each slot's resting local positions, captured in Awake; they are used to restore
	/// slots and as tween targets after a fly-in.
	/// </summary>
	private Dictionary<string,Vector3> seatPosDic = new Dictionary<string, Vector3> ();
	private string uuidBeforeChange; // 存储更换前装备的uid
	private bool inAnim;
	private int limitNum;
	private ItemInfo equipingItem;
	/// <summary>
	/// This is the uid shown in the details panel; SetTargetItem skips the refresh when it is asked
	/// for the same uid.
	/// </summary>
	private string targetItemUid;

	private void Awake()
	{
		cell_container = new ListContainer<IconBase>(equipmentIcon);
		btn_unload.onClick.Add(new EventDelegate(OnClickUnload));
		btn_upgrade.onClick.Add(new EventDelegate(OnClickUpgrade));
		btn_exit.onClick.Add(new EventDelegate(OnClickExit));
		UIEventListener.Get(cover.gameObject).onClick += OnClickBG;
		foreach(EquipPos pos in equipPosList)
		{
			pos.onClickEquip = OnClickEquipPos;
			// Positions are captured before any tween moves the slots.
			seatPosDic[pos.pos] = pos.transform.localPosition;
		}
	}

	private void OnEnable()
	{
		// The listeners are registered only while the panel is enabled and removed in OnDisable,
		// so a hidden panel does not react.
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EQUIP_LOAD, OnEquipLoad);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnEquipUpgrade);
	}

	private void OnDisable()
	{
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EQUIP_LOAD, OnEquipLoad);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.USE_ITEM_IN_SUBVIEW, OnEquipUpgrade);
	}
	public void Initial(int heroID, string pos)
	{
		gameObject.SetActive(true);
		// Stops any pending equip coroutine from an earlier session and clears the rollback state.
		ResetAnim();
		this.heroID = heroID;
		// curPos is cleared so the SelectPos call below does not return early when the same slot
		// is requested again.
		curPos = String.Empty;
		targetItemUid = String.Empty;
		icon_index_dic.Clear();
		oldEquipmentDic.Clear();
		newEquipmentDic.Clear();
		equip_upgrade_view.gameObject.SetActive(false);
		HeroInfo hero_info = Singleton<PlayerData>.Instance.heroList[heroID];
		for(int i = 0;i < equipPosList.Length;i++)
		{
			string pos_name = equipPosList[i].pos;
			// Missing or empty slots are stored as empty strings, so every slot key exists in both
			// maps and later lookups by position do not fail.
			if(hero_info.equip.ContainsKey(pos_name) && !String.IsNullOrEmpty(hero_info.equip[pos_name]))
			{
				oldEquipmentDic[pos_name] = hero_info.equip[pos_name];
				newEquipmentDic[pos_name] = hero_info.equip[pos_name];
			}else
			{
				oldEquipmentDic[pos_name] = String.Empty;
				newEquipmentDic[pos_name] = String.Empty;
			}
			// Puts each slot back at its seat and drops any tween left from an earlier fly-in.
			equipPosList[i].transform.localPosition = seatPosDic[pos_name];
			TweenPosition tween = equipPosList[i].GetComponent<TweenPosition>();
			if(tween!=null){
				DestroyImmediate(tween);
			}
		}
		RefreshEquip();
		SelectPos(pos);
		RefreshScrollview();
	}
		
	private void OnClickEquipPos(string pos)
	{
		SelectPos(pos);
	}

	#region Event_Handler
	private void OnEquipLoad(Notification no)
	{
		RefreshEquip();
	}

	private void OnEquipUpgrade(Notification no)
	{
		RefreshEquip();
		// targetItemUid is cleared before the call so the same uid passes the equality check in
		// SetTargetItem and the details re-render at the new level.
		string _uid = targetItemUid;
		targetItemUid = String.Empty;
		SetTargetItem(_uid);
	}
	#endregion
	private void RefreshEquip()
	{
		HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList[heroID];
		for(int i=0;i<equipPosList.Length;i++)
		{
			string pos_name = equipPosList[i].pos;
			// Slots absent from the hero's equip map are shown without an item.
			if(heroInfo.equip.ContainsKey(pos_name))
			{
				equipPosList[i].Init(heroID, newEquipmentDic[pos_name], false);
			}else
			{
				equipPosList[i].Init(heroID);
			}
		}
	}

	private void SelectPos(string pos)
	{
		// Selecting the slot that is already selected does nothing.
		if(curPos.Equals(pos))
		{
			return;
		}
		curPos = pos;
		EquipPos equipPos = null;
		for(int i=0;i<equipPosList.Length;i++)
		{
			EquipPos t_equipPos = equipPosList[i];
			if(t_equipPos!=null && t_equipPos.pos.Equals(pos)){
				equipPos = t_equipPos;
				break;
			}
		}
		// If no slot matches the position, the highlight is parked under this panel and hidden,
		// and the details are cleared.
		if(equipPos == null)
		{
			spr_selected.transform.SetParent(this.transform);
			spr_selected.gameObject.SetActive(false);
			SetTargetItem(String.Empty);
		}else
		{
			spr_selected.transform.SetParent(equipPos.transform.parent);
			spr_selected.transform.localPosition = equipPos.transform.localPosition;
			spr_selected.gameObject.SetActive(true);
			SetTargetItem(newEquipmentDic[pos]);
		}
	}

	private EquipPos GetPosCom(string pos)
	{
		for(int i=0;i<equipPosList.Length;i++)
		{
			EquipPos t_equipPos = equipPosList[i];
			if(t_equipPos!=null && t_equipPos.pos.Equals(pos)){
				return t_equipPos;
			}
		}
		return null;
	}

	private void RefreshScrollview(bool resetPos = true)
	{
		cell_container.Reset();
		icon_index_dic.Clear();
		int x = 0,y=0;
		int x_step, y_step;
		x_step = 118;
		y_step = 113;

		List<ItemInfo> orderList = Singleton<PlayerData>.Instance.package;
		orderList.Sort();
		int num = 1;

		foreach(var v in orderList)
		{
			ItemInfo i = v;
			ItemProperty pro = Singleton<ItemConfig>.Instance.GetItemProperty(i.item);
			if (pro == null)
			{
				Logger.Debug("用户拥有错误的道具: " + v.item);
				continue;
			}

			if (pro.type == "equipment")
			{
				/**
			 	* equipped==0 or 
			 	* equipped!=0 and in oldEquipmentDic, expect for all in newEquipmentDic
			 	*/
				if (i.equipped != 0 && !oldEquipmentDic.ContainsValue(i.id)) {
					continue;
				}
				if (newEquipmentDic.ContainsValue(i.id)) {
					continue;
				}

				IconBase icon = cell_container.GetObject();
				cell_container.MoveNext();
				icon.SetItemInfo(i);
				UIEventListener.Get(icon.gameObject).onClick = OnClickEquipIcon;
				icon_index_dic[icon.gameObject] = i;
				icon.gameObject.SetActive(true);
				icon.transform.localPosition = new Vector3(x,y,0);
				// Four icons fit per row: x grows by 118, and after every fourth icon x resets and
				// y drops by 113.
				if(num%4 == 0){
					y-=y_step;
					x = 0;
				}else{
					x+=x_step;
				}
				num++;
			}
		}
		// num is the icon count plus one. When it leaves remainder 1, the last row is full and y
		// is already below it, so the height is -y. Otherwise one row is added. Examples: 4 icons
		// gives 113, 5 icons gives 226, and 0 icons gives 0.
		if(num%4 == 1){
			drag.height = -y;
		}else{
			drag.height = -y+y_step;
		}

		cell_container.UnifyRest();
		if(resetPos)
		{
			scrollview.ResetPosition();
		}
	}

	private void OnClickEquipIcon(GameObject go)
	{
		if(inAnim){
			return;
		}
		SoundManager.PlaySFX("Sounds/sfx/decide");
		ItemInfo info = icon_index_dic[go];
		equipingItem = info;
		// The slot's previous uid is kept so equipOnProcess can restore it.
		uuidBeforeChange = newEquipmentDic[curPos];
		newEquipmentDic[curPos] = info.id;
		RefreshEquip();
		EquipPos pos = GetPosCom(curPos);
		// The slot is moved to the clicked icon's position, translated into the slot's parent
		// space, then tweened back to its seat over 0.2 seconds.
		pos.transform.localPosition = go.transform.localPosition + this.scrollview.transform.localPosition - pos.transform.parent.localPosition;
		TweenPosition.Begin (pos.gameObject, 0.2f, seatPosDic[curPos]);
		RefreshScrollview(false);
		SetTargetItem(info.id);
		StartCoroutine(equipOnProcess());
	}

	private void ResetAnim()
	{
		inAnim = false;
		uuidBeforeChange = String.Empty;
		equipingItem = null;
		StopAllCoroutines();
	}

	IEnumerator equipOnProcess()
	{
		inAnim = true;
		// The wait matches the tween duration, and inAnim blocks other clicks until the limit
		// check finishes.
		yield return new WaitForSeconds(0.2f);
		if(CheckEquipmentTypeLimit(equipingItem))
		{
			ItemProperty pro = Singleton<ItemConfig>.Instance.GetItemProperty(equipingItem.item);
			int type = pro.GetValue<int>("type", 0);
			limitNum = Grid.GetEquipTypeLimit(type);
			Alert.Init(Localization.Format("equipment-equip-limit", limitNum)
				, null, null, 0, null);
			// Rolls back the slot, the grid and the details when the type limit would be exceeded.
			newEquipmentDic[curPos] = uuidBeforeChange;
			RefreshEquip();
			RefreshScrollview(false);
			SetTargetItem(uuidBeforeChange);
			inAnim = false;
		}
		else
		{
			inAnim = false;
		}
	}

	private bool CheckEquipmentTypeLimit(ItemInfo equip)
	{
		HeroInfo hero = Singleton<PlayerData>.Instance.heroList[heroID];
		if(hero.equip == null){
			return false;
		}
		ItemProperty pro = Singleton<ItemConfig>.Instance.GetItemProperty(equip.item);
		int type = pro.GetValue<int>("type", 0);
		// The count starts at 1 for the item being equipped and rises for each other staged slot
		// of the same type. It returns true once the count exceeds that type's limit; with a limit
		// of 2 and two other slots of that type, 3 > 2 returns true.
		int limit = 1;
		foreach (KeyValuePair<string,string> pair in newEquipmentDic) 
		{
			if(pair.Key.Equals(curPos))
			{
				continue;
			}
			if(string.IsNullOrEmpty(pair.Value))
			{
				continue;
			}
			ItemInfo item = Singleton<PlayerData>.Instance.package.Find (
				delegate(ItemInfo obj) {
				return obj.id.Equals(pair.Value);
			} );
			if(item == null){
				continue;
			}
			ItemProperty item_pro = Singleton<ItemConfig>.Instance.GetItemProperty(item.item);
			int item_type = item_pro.GetValue<int>("type", 0);
			int l_limit = Grid.GetEquipTypeLimit(item_type);
			if(item_type == type)
			{
				limit++;
				if(limit > l_limit)
				{
					return true;
				}
			}
		}
		return false;
	}

	private void SetTargetItem(string uuid)
	{
		// An empty uuid clears the panel; because targetItemUid becomes empty too, the equality
		// check below then returns.
		if(string.IsNullOrEmpty(uuid))
		{
			targetItemUid = uuid;
			cur_icon.SetItemInfo(null);
			lbl_description.text = string.Empty;
			btn_unload.gameObject.SetActive(false);
			btn_upgrade.gameObject.SetActive(false);
		}
		if (targetItemUid.Equals(uuid))
		{
			return;
		}

		ItemInfo item = Singleton<PlayerData>.Instance.FindItemInPackage(uuid);
		if (item == null) 
		{
			return;
		}
		targetItemUid = uuid;
		btn_upgrade.gameObject.SetActive(true);
		btn_unload.gameObject.SetActive(true);
		// Upgrading is enabled only below the equipment level cap.
		btn_upgrade.isEnabled = item.level < GlobalConfig.EQUIPMENT_LEVEL_MAX;
		ItemProperty pro = Singleton<ItemConfig>.Instance.GetItemProperty(item.item);
		cur_icon.SetItemInfo(item);
		// The quality colour is indexed by level - 1, so item levels are treated as 1-based.
		cur_icon.lbl_name.text = string.Format("{0}[{2}][-] {1}", MyUtils.quality_colors[item.level - 1], Localization.Get ((string)pro.name), MyUtils.GetQualityDisplay(item.level));

		EquipmentEffectData effectData = Singleton<EquipmentConfig>.Instance.GetConfig(item.item);
		if(effectData!=null)
		{
			lbl_description.text = string.Format("[5EB4A9]{0}[-]", effectData.GetEffectDesc(item.level));
		}
	}

	/**
     * 卸下装备
     */
	private void OnClickUnload()
	{
		if(inAnim)
		{
			return;
		}
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// Unloading only stages an empty slot. The item leaves newEquipmentDic and so reappears in
		// the refreshed grid.
		if(newEquipmentDic.ContainsKey(curPos)){
			newEquipmentDic[curPos] = string.Empty;
			SetTargetItem(string.Empty);
			RefreshScrollview(false);
			RefreshEquip();
		}
	}

	private void OnClickUpgrade()
	{
		if(inAnim)
		{
			return;
		}
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// The upgrade window opens for the item currently shown in the details panel.
		ItemInfo info = Singleton<PlayerData>.Instance.FindItemInPackage(targetItemUid);
		equip_upgrade_view.gameObject.SetActive(true);
		equip_upgrade_view.Initial(info);
	}

	/**
     * 发送服务器,替换装备
     */
	private void OnClickExit()
	{
		if(inAnim)
		{
			return;
		}
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		bool hasChanged = false;
		// clean duplicate
		List<string> keys = new List<string>();
		foreach (KeyValuePair<string,string> pair in newEquipmentDic) 
		{
			keys.Add(pair.Key);
		}
		// Keys are scanned from last to first. A slot whose uid also appears in an earlier slot is
		// cleared, so only the first occurrence in enumeration order keeps the item.
		for(int i=keys.Count-1; i>=0; i--)
		{
			if(string.IsNullOrEmpty(newEquipmentDic[keys[i]])){
				continue;
			}
			bool has = false;
			for(int j=i-1; j>=0; j--)
			{
				if(newEquipmentDic[keys[i]] == newEquipmentDic[keys[j]]){
					has = true;
					break;
				}
			}
			if(has){
				newEquipmentDic[keys[i]] = String.Empty;
			}
		}
		// check change
		foreach (KeyValuePair<string,string> pair in oldEquipmentDic) 
		{
			if(!pair.Value.Equals(newEquipmentDic[pair.Key]))
			{
				hasChanged = true;
				break;
			}
		}
		if (hasChanged) 
		{
			HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList[heroID];
			Dictionary<string, string> equipDic = new Dictionary<string, string>();
			// Only slots that exist in the hero's equip map are included in the request.
			for(int i=0;i<equipPosList.Length;i++)
			{
				string pos_name = equipPosList[i].pos;
				if(heroInfo.equip.ContainsKey(pos_name))
				{
					equipDic[pos_name] = newEquipmentDic[pos_name];
				}
			}
			// On success, the troop page is flagged, the panel closes and EQUIP_LOAD is broadcast.
			// On failure, Initial reloads the editor from the hero's stored equipment, keeping the
			// current slot.
			WebSocketClient.instance.EquipSet(heroID, equipDic, delegate(bool obj) {
				if(obj){
					TroopArrayPage.equip_changed = true;
					gameObject.SetActive(false);
					Singleton<NotificationCenter>.Instance.Notify(NotificationID.EQUIP_LOAD);
				}else{
					Initial(heroID, curPos);
				}
				return false;
			});
		} else 
		{
			gameObject.SetActive(false);
		}
	}

	private void OnClickBG(GameObject go)
	{
		// Clicking the background behaves exactly like the exit button, including the inAnim
		// guard.
		OnClickExit();
	}
}
