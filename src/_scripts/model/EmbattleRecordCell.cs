/*
 * One row of the embattle record list. Initial copies an EmbattleRecord into labels and sprites,
 * coloring score, silver, troop and result blue for wins and red for losses. It also picks a hero
 * frame from the skill and level caps. The view button is shown only for positive record ids; it
 * asks the server for that record, then decompresses and deserializes the stored replay and starts
 * playback.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmbattleRecordCell : MonoBehaviour
{
    public UILabel lblName;
    public UIButton btnView;

    public UISprite sprHero;
    public UISprite sprHeroFrame;

    public UILabel lblScore;
    public UILabel lblGold;
    public UILabel lblTroop;
    public UILabel lblAttackDefence;

    public UILabel lblResult;
    public UILabel lblResultTime;
    public UISprite sprRecord;

    int recordID;

    void Awake()
    {
        btnView.onClick.Clear();
        // Clearing first keeps OnClickViewRec as the button's only handler.
        btnView.onClick.Add(new EventDelegate(OnClickViewRec));
    }

    public void Initial(EmbattleRecord record)
    {
        recordID = record.recordId;

        lblName.text = string.Format("{0}\n{1}", record.playerName, record.guild);
        lblScore.text = "(score)" + RecordColor(record.win) + record.score.ToString();
        lblGold.text = "(silver)" + RecordColor(record.win) + record.grabSilver.ToString();
        // The cost is shown negated, so a cost of 30 reads -30.
        lblTroop.text = "(troop)" + RecordColor(record.win) + (-record.cost).ToString();

        btnView.gameObject.SetActive(recordID > 0);

        lblAttackDefence.text = record.FightType();
        lblResult.text = RecordColor(record.win) + record.Result();
        lblResultTime.text = record.ResultTime();

        sprHero.spriteName = string.Format("troop_{0}", record.hero_id);
        sprRecord.spriteName = record.win ? "embattle_record_win" : "embattle_record_fail";
        // Max skill outranks max level when choosing the frame.
        if (record.hero_skill >= GlobalConfig.SKILL_LEVEL_MAX)
        {
            sprHeroFrame.spriteName = "icon_frame_3";
        }
        else if (record.hero_level >= GlobalConfig.HERO_LEVEL_MAX)
        {
            sprHeroFrame.spriteName = "icon_frame_2";
        }
        else
        {
            sprHeroFrame.spriteName = "icon_frame_1";
        }
    }

    string RecordColor(bool iswin)
    {
        return iswin ? "[78D6F8]" : "[FF6969]";
    }

    string RecordInt(int num)
    {
        string str = (num >= 0) ? "+" : string.Empty;
        str += num.ToString();
        return str;
    }

    void OnClickViewRec()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.EmbattleGetRecord(recordID, (s) =>
        {
            if (s)
            {
                // After a successful request the replay is read from embattleData.tempRecord as
                // base64 compressed text.
                var recordstr = MyUtils.DecompressStringFromBase64String(Singleton<PlayerData>.Instance.embattleData.tempRecord);
                var record = DataParser.DeserializeObject<Dictionary<string, object>>(recordstr);
                GamePlayback.BeginEmbattleRecord(record);
                return true;
            }
            return false;
        });
    }
}
