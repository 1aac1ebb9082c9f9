using UnityEngine;

/// <summary>
/// 赛季任务页: 赛季等级与经验, 抽奖次数, 任务列表
/// </summary>
public class SeasonTaskPage : MonoBehaviour
{
	public UILabel lv_txt;
	public UILabel exp_txt;
	public UISprite exp_bar;
	public UILabel draw_txt;
	public UILabel task_txt;
	ListContainer<UILabel> task_container;
	public UIButton btn_close;

	void Awake()
	{
		task_container = new ListContainer<UILabel>(task_txt, true);
		btn_close.onClick.Add(new EventDelegate(OnClickClose));
	}

	void OnEnter()
	{
		SeasonTaskModel model = Singleton<PlayerData>.Instance.seasonTask;
		model.onExpChanged += Refresh;
		model.onDrawNumChanged += Refresh;
		Refresh();
	}

	void OnDisable()
	{
		SeasonTaskModel model = Singleton<PlayerData>.Instance.seasonTask;
		if (model != null)
		{
			model.onExpChanged -= Refresh;
			model.onDrawNumChanged -= Refresh;
		}
	}

	void Refresh()
	{
		SeasonTaskModel model = Singleton<PlayerData>.Instance.seasonTask;
		lv_txt.text = Localization.Format("lv-display", model.curLevel);
		exp_txt.text = string.Format("{0}/{1}", model.curExp, model.costExp);
		exp_bar.fillAmount = model.costExp > 0 ? (float)model.curExp / model.costExp : 0f;
		draw_txt.text = model.drawNum.ToString();

		task_container.Reset();
		foreach (SeasonTaskModel.TaskData task in model.tasks)
		{
			UILabel cell = task_container.GetObject();
			task_container.MoveNext();
			string state = task.isRewarded ? "[808080]" : (task.canReward ? "[49B449]" : "[FFFFFF]");
			cell.text = state + Localization.Format("season-task-" + task.id, task.value) + "[-]";
			cell.transform.localPosition = task_txt.transform.localPosition + new Vector3(0f, -50f * (task_container.UsingCount - 1), 0f);
		}
		task_container.UnifyRest();
	}

	void OnClickClose()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
		MyPage.RootSwitchBack();
	}
}
