/*
 * Lists the player's mentor first, then each classmate except the player, in pooled rows like the
 * apprentice list. Leftover rows are passed to MoveAway, and the grid is then laid out again.
 */
using UnityEngine;

public class MentorMasterView : TabSubviewBase
{
	public MentorApprenticeItem mentorApprenticeItem;

	ListContainer<MentorApprenticeItem> container;
    public UIScrollView scrollview;

    void Awake() {
		container=new ListContainer<MentorApprenticeItem>(mentorApprenticeItem,true);
	}

	public override void Refresh() {
		container.Reset();

		if(Singleton<PlayerData>.Instance.mentorShip.mentorInfo!=null){
			MentorApprenticeItem item=container.GetObject();
			container.MoveNext();
			item.Init(Singleton<PlayerData>.Instance.mentorShip.mentorInfo);
		}

		if(Singleton<PlayerData>.Instance.mentorShip.classmates!=null){
		for(int i = 0; i < Singleton<PlayerData>.Instance.mentorShip.classmates.Count; i++) {
			// A classmate whose id equals the player's id is skipped, so the player does not
			// appear in their own list.
			if(Singleton<PlayerData>.Instance.mentorShip.classmates[i].id==Singleton<PlayerData>.Instance.id) {
				continue;
			}
			MentorApprenticeItem item=container.GetObject();
			container.MoveNext();
			item.gameObject.SetActive(true);

			item.Init(Singleton<PlayerData>.Instance.mentorShip.classmates[i]);
		}
		}
		container.UnifyRest(MoveAway);
       scrollview.GetComponent<UIGrid>().Reposition();
        scrollview.ResetPosition();
    }

	void MoveAway(MonoBehaviour mo) {
		mo.gameObject.SetActive(false);
	}
}
