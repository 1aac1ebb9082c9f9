/*
 * Shows one of two panels from the mentorship data: the apprentice task panel while the player has
 * a mentor and finish is 0, otherwise the mentor profile. For the task, each condition in the
 * config is compared with a value read from player data, and one text row is written per
 * condition. The complete button is enabled only if every value meets its target. A successful
 * MentorTask call runs Refresh again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MentorInfoView : TabSubviewBase
{
	public Transform MasterNode;
    public Transform TaskNode;

    public UILabel task_title_txt;
    public UILabel[] task_desc_txt;
    public UILabel[] task_process_txt;
    public RewardCom rewardCom;
    public UIButton task_complete_btn;

	public UILabel mentor_level_txt;
	public UILabel mentor_title_txt;
	public UILabel mentor_point_txt;
	public UILabel mentor_info_txt;
	public UILabel lbl_self_name;
	public UISprite spr_icon;

	void Awake() {
		task_complete_btn.onClick.Clear();
		task_complete_btn.onClick.Add(new EventDelegate(MentorTask));
	}

	public override void Refresh() {
		bool value=Singleton<PlayerData>.Instance.mentorShip.mentorInfo!=null
			&& Singleton<PlayerData>.Instance.mentorShip.finish==0;
		MasterNode.gameObject.SetActive(!value);
		TaskNode.gameObject.SetActive(value);

		if(value) {
			// task["apprentice"] must hold an "id" entry, which selects the ApprenticeTaskConfig.
			Dictionary<string,int> taskinfo=Singleton<PlayerData>.Instance.mentorShip.task["apprentice"];
			int taskID=taskinfo["id"];
			ApprenticeTaskConfig config=Grid.GetApprenticeTaskConfig(taskID);

			task_title_txt.text=$"{Localization.Get("apprentice-task")}{taskID}";

			// config.cond deserializes to a map from condition key to target, and the enumeration
			// order decides which text row each condition fills.
			Dictionary<string, int> taskcond = DataParser.DeserializeObject<Dictionary<string, int>>(config.cond);
			bool enabled=true;
			var it = taskcond.GetEnumerator();
			int index=0;
			while(it.MoveNext()) {
				int cur_cond=0;
				// cur_desc starts as the target number and is replaced only for arena.
				string cur_desc=it.Current.Value.ToString();

				switch(it.Current.Key) {
					case "arena":
						// For arena, the current value is the id of the arena matched to maxScore,
						// and the target is shown by arena name.
						cur_cond=Grid.GetArenaByScore(Singleton<PlayerData>.Instance.maxScore).id;
						cur_desc=Localization.Get(Grid.GetArenaConfig(it.Current.Value).name);
						break;
					case "level":
						cur_cond=Singleton<PlayerData>.Instance.lv;
						break;
					case "herolv":
						int max=0;
						foreach(KeyValuePair<int,HeroInfo> kvp in Singleton<PlayerData>.Instance.heroList){
							max=Mathf.Max(kvp.Value.level,max);
						}
						cur_cond=max;
						break;
					case "glyphs":
						// For glyphs, the value is the largest number of positive entries found in
						// any one glyph list.
						foreach(List<CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> temp in Singleton<PlayerData>.Instance.glyphsList){
							int tempcount=0;
							foreach(int glyph in temp){
								if(glyph>0) {
									tempcount++;
								}
							}
							if(tempcount>cur_cond) {
								cur_cond=tempcount;
							}
						}
						break;
					case "heroskill":
						int maxskill=0;
						foreach(KeyValuePair<int,HeroInfo> kvp in Singleton<PlayerData>.Instance.heroList){
							maxskill=Mathf.Max(kvp.Value.skillLV,maxskill);
						}
						cur_cond=maxskill;
						break;
					case "embattle":
						int count=0;
						if(Singleton<PlayerData>.Instance.levelData!=null) {
							// For embattle, the value counts levelData entries with a rank above
							// 0; a null levelData gives 0.
							foreach(var kvp in Singleton<PlayerData>.Instance.levelData){
								if(kvp.Value!=null && kvp.Value.ContainsKey("rank") && 
									Convert.ToInt32(kvp.Value["rank"])>0) {
										count++;
									}
							}
						}
						cur_cond=count;
						break;
					default:
						// Other keys read their progress from the task info under the same key, or
						// 0 if it is absent.
						cur_cond=taskinfo.ContainsKey(it.Current.Key)?
							taskinfo[it.Current.Key]:0;
						break;
				}
				// Example: a level target of 10 with player level 8 gives 8 < 10, so the button
				// stays disabled and the row reads 8/10.
				if(cur_cond<it.Current.Value) {
					enabled=false;
				}

				string process=cur_cond.ToString();
				if(it.Current.Key.Equals("arena")) {
					process=Localization.Get(Grid.GetArenaConfig(cur_cond).name);
				}

				task_desc_txt[index].text=Localization.Format("apprentice-task-"+it.Current.Key,cur_desc);
				task_process_txt[index].text=$"{process}/{cur_desc}";

				index++;
			}

			rewardCom.SetReward(config.bonus);

			task_complete_btn.isEnabled=enabled;
		} else {
			lbl_self_name.text=Singleton<PlayerData>.Instance.nickname;
			spr_icon.spriteName=$"troop_{Singleton<PlayerData>.Instance.currentHero}_circle";
			mentor_level_txt.text=Singleton<PlayerData>.Instance.mentorShip.level.ToString();
			mentor_title_txt.text=Localization.Get(Singleton<PlayerData>.Instance.mentorShip.title);
			mentor_point_txt.text=Singleton<PlayerData>.Instance.mentorShip.mentorPoint.ToString();
			mentor_info_txt.text=Singleton<PlayerData>.Instance.mentorShip.mentorInfo!=null ?
				Singleton<PlayerData>.Instance.mentorShip.mentorInfo.nickname : string.Empty;
		}
	}

	void MentorTask() {
		WebSocketClient.instance.MentorTask((b) => {
			if(b) {
				Refresh();
				return true;
			}
			return false;
		});
	}
}
