/*
 * Shows a '#'-separated reward string as icons, one per 'type|count' entry, and empties any icons
 * left over.
 */
using System;
using UnityEngine;

public class RewardCom : MonoBehaviour {
    public IconBase[] icons;

    /// <summary>
    /// Counts active icons from the start and stops at the first inactive one, so icons active
    /// after a gap are not counted.
    /// </summary>
    public int count {
        get {
            int count = 0;
            for (int i = 0; i < icons.Length; i++) {
                if (icons[i].gameObject.activeSelf) {
                    count++;
                } else {
                    break;
                }
            }
            return count;
        }
    }

    public void SetReward(string rewardInfo) {
    	int index = 0;
        string[] arr = null;
        if (!string.IsNullOrEmpty(rewardInfo)) {
            string[] rewardsInfo = rewardInfo.Split('#');
            for (int i = 0; i < rewardsInfo.Length; i++) {
                // Entries beyond the number of icons are skipped.
                if (index >= icons.Length) {
                    continue;
                }
                arr = rewardsInfo[i].Split('|');
                int num = 1;
                // TryParse overwrites num, so an unparsable count gives 0, not 1.
                int.TryParse(arr[1], out num);
            	// troop passes the number alone; pet passes both parts joined, e.g. "pet|12" gives
            	// "pet12"; anything not starting with item is treated as a currency.
            	if (arr[0].Equals("troop")) {
            		//hero
            		icons[index++].SetIconInfo(num);
                } else if (arr[0].Equals("pet")) {
                    //pet
                    icons[index++].SetIconInfo(arr[0]+arr[1]);
            	} else if (arr[0].StartsWith("item")) {
                    //item
                    string itemId = arr[0];
                    int itemNum = 1;
                    // An item type with an underscore carries its own count after the last one:
                    // "item_7_2|1" shows item_7 with 2 and ignores the 1.
                    int i_ = arr[0].LastIndexOf('_');
                    if (i_ >= 0) {
                        itemId = arr[0].Substring(0, i_);
                        string[] spt = arr[0].Split('_');
                        itemNum = int.Parse(spt[spt.Length - 1]);
                        icons[index++].SetIconInfo(itemId, itemNum);
                    } else {
                        icons[index++].SetIconInfo(itemId, num);
                    }
                } else {
                    //currency
                    icons[index++].SetIconInfo(arr[0], num);
                }
            }
        }
        // Clears the icons not filled above, including all of them for an empty string.
        for (int i = index; i < icons.Length; i++) {
            icons[i].SetEmpty();
        }
    }
}
