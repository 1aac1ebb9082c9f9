/*
 * Shows one decomposable item: it activates the cell, sets the icon from the item and prints the
 * essence amount after a fixed prefix.
 */
using UnityEngine;

public class DecomposeCell : MonoBehaviour {
    public IconBase info_icon;
    public UILabel essence_txt;

    public string id; 

	void Start () {
	
	}
	
	void Update () {
	
	}

    public void Init(ItemInfo item,int essence)
    {
		id = item.id;
        gameObject.SetActive(true);
        info_icon.SetItemInfo(item);
        essence_txt.text = string.Format("(s){0}", essence);
    }
}
