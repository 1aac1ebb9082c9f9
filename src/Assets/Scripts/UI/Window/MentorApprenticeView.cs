/*
 * Lists the player's apprentices, one pooled row each, from a ListContainer built on the template
 * item.
 */
using UnityEngine;

public class MentorApprenticeView : TabSubviewBase
{
	public MentorApprenticeItem mentorApprenticeItem;

	ListContainer<MentorApprenticeItem> container;
    public UIScrollView scrollview;

    void Awake() {
		container=new ListContainer<MentorApprenticeItem>(mentorApprenticeItem,true);
	}

	public override void Refresh() {
		container.Reset();

		for (int i = 0; i < Singleton<PlayerData>.Instance.mentorShip.apprentices.Count; i++) {
			MentorApprenticeItem item=container.GetObject();
			container.MoveNext();
			item.gameObject.SetActive(true);

			item.Init(Singleton<PlayerData>.Instance.mentorShip.apprentices[i]);
		}
		// UnifyRest gets MoveAway, which deactivates any row it receives; layout is redone
		// afterwards so it reflects the final set of active rows.
		container.UnifyRest(MoveAway);
       scrollview.GetComponent<UIGrid>().Reposition();
        scrollview.ResetPosition();
    }

	void MoveAway(MonoBehaviour mo) {
		mo.gameObject.SetActive(false);
	}
}
