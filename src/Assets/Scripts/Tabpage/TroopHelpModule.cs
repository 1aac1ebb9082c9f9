using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 兵种克制说明: 出战的每个兵种一行, 后面是它克制的兵种
/// </summary>
public class TroopHelpModule : MonoBehaviour {

	public TroopIcon troop_icon;
	public TroopIcon anti_icon;

	private ListContainer<TroopIcon> troop_container;
	private ListContainer<TroopIcon> anti_container;

	private const float ROW_HEIGHT = 90f;
	private const float ANTI_STEP = 60f;
	private const int ANTI_MAX = 4;

	public void Refresh() {
		if (troop_container == null) {
			troop_container = new ListContainer<TroopIcon>(troop_icon, true);
			anti_container = new ListContainer<TroopIcon>(anti_icon, true);
		}
		troop_container.Reset();
		anti_container.Reset();

		Vector3 pos = troop_icon.transform.localPosition;
		Vector3 anti_pos = anti_icon.transform.localPosition;
		foreach (int id in Singleton<PlayerData>.Instance.troopSelected) {
			TroopIcon icon = troop_container.GetObject();
			troop_container.MoveNext();
			icon.SetTroopID(id, true);
			icon.transform.localPosition = pos;

			List<int> anti = TroopInfoTab.GetAntiTroopList(id);
			for (int i = 0; i < anti.Count && i < ANTI_MAX; i++) {
				TroopIcon a = anti_container.GetObject();
				anti_container.MoveNext();
				a.SetTroopID(anti[i], true);
				a.transform.localPosition = anti_pos + new Vector3(i * ANTI_STEP, 0f, 0f);
			}
			pos.y -= ROW_HEIGHT;
			anti_pos.y -= ROW_HEIGHT;
		}
		troop_container.UnifyRest();
		anti_container.UnifyRest();
	}
}
