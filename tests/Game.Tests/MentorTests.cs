using System;
using UnityEngine;
using Xunit;

// The mentor tab of the profile (the lobby's flag); the stand-in's player starts with no mentor or apprentice.
public class MentorTests
{
    static MentorRootWin MentorTab(LobbyPage lobby)
    {
        if (MyPage.HasPopup("StatusWin")) GameScene.Tap(MyPage.root.currentPopup.transform.Find("btn_exit"));
        UICamera.Tap(lobby.flag);
        var info = MyPage.root.currentPopup.GetComponent<PlayerInfoWin>();
        GameScene.Tap(info.tab_group.spr_tab_array[2]);
        return ((MentorRootTab)info.tab_views[2]).selfWin;
    }

    static void AcceptApprentice(int id, string name)
    {
        GameScene.server.Push("NOTICE_MESSAGE", "{\"data\":{\"type\":\"11\",\"id\":\"" + id + "\",\"name\":\"" + name + "\"}}");
        NoticeWin notice = null;
        Assert.True(GameScene.FramesUntil(() => (notice = (NoticeWin)UnityEngine.Object.FindObjectOfType(typeof(NoticeWin))) != null && notice.info_txt.text == name));
        UICamera.Tap(notice.btn_ok);
    }

    [Fact]
    public void AnApprenticeIsTakenAndKickedAndAnApprenticeDoesHisTaskAndLeaves()
    {
        LobbyPage lobby = ClanTests.FreshLobby();
        int mark = GameScene.server.Requests.Count;
        MentorRootWin mentor = MentorTab(lobby);
        Assert.True(mentor.introduceView.gameObject.activeSelf);

        GameScene.server.NextReply("PLAYER_MENTOR_ACCEPT", "{\"playerData\":{\"mentorShip\":{\"mentorPoint\":120,\"apprentices\":[{\"id\":1004,\"nickname\":\"Dee\",\"lv\":2,\"type\":0}]}}}");
        AcceptApprentice(1004, "Dee");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.mentorShip != null));
        mentor = MentorTab(lobby);
        var info = (MentorInfoView)mentor.tab_views[0];
        Assert.Equal(("2", "mentor-title-2", "120"), (info.mentor_level_txt.text, info.mentor_title_txt.text, info.mentor_point_txt.text));
        GameScene.Tap(mentor.tab_group.spr_tab_array[2]);
        var dee = mentor.tab_views[2].GetComponentInChildren<MentorApprenticeItem>();
        Assert.Equal(("Dee", "apprentice"), (dee.name_txt.text, dee.relationship_txt.text));
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        GameScene.server.NextReply("PLAYER_MENTOR_KICK", "{\"playerData\":{\"mentorShip\":{\"mentorPoint\":120,\"apprentices\":[],\"kickAt\":" + now + "}}}");
        GameScene.Tap(dee.kick_btn);
        Assert.True(GameScene.FramesUntil(() => mentor.introduceView.gameObject.activeSelf));
        // a day must pass after a kick before another apprentice
        AcceptApprentice(1007, "Eve");
        Assert.Equal(new[] { "mentor-kick-punish" }, GameScene.AwaitAlerts());

        // the player's mentor took him; his task: level 1 and three wins, of which he has two
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"mentorShip\":{\"finish\":0,\"mentorInfo\":{\"id\":1006,\"nickname\":\"Max\",\"type\":1},\"task\":{\"apprentice\":{\"id\":1,\"win\":2}}}}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.mentorShip.mentorInfo != null));
        mentor = MentorTab(lobby);
        info = (MentorInfoView)mentor.tab_views[0];
        Assert.Equal(("apprentice-task", "apprentice-task1"), (mentor.tab_group.lbl_title_array[0].text, info.task_title_txt.text));
        Assert.Equal("2/3", info.task_process_txt[1].text);
        Assert.False(info.task_complete_btn.isEnabled);
        GameScene.server.Push("NOTICE_UPDATE", "{\"playerData\":{\"mentorTask\":{\"apprentice\":{\"id\":1,\"win\":3}}}}");
        Assert.True(GameScene.FramesUntil(() => Singleton<PlayerData>.Instance.mentorShip.task["apprentice"]["win"] == 3));
        mentor = MentorTab(lobby);
        info = (MentorInfoView)mentor.tab_views[0];
        GameScene.server.NextReply("PLAYER_MENTOR_TASK", "{\"playerData\":{\"mentorShip\":{\"finish\":1,\"mentorInfo\":{\"id\":1006,\"nickname\":\"Max\",\"type\":1}}}}");
        GameScene.Tap(info.task_complete_btn);
        Assert.True(GameScene.FramesUntil(() => info.MasterNode.gameObject.activeSelf && info.mentor_info_txt.text == "Max"));

        GameScene.Tap(mentor.tab_group.spr_tab_array[1]);
        var max = mentor.tab_views[1].GetComponentInChildren<MentorApprenticeItem>();
        Assert.Equal(("Max", "mentor", true), (max.name_txt.text, max.relationship_txt.text, max.away_btn.gameObject.activeSelf));
        GameScene.server.NextReply("PLAYER_MENTOR_AWAY", "{\"playerData\":{\"mentorShip\":{}}}");
        GameScene.Tap(max.away_btn);
        Assert.True(GameScene.FramesUntil(() => mentor.introduceView.gameObject.activeSelf));
        Assert.Equal(new[] { "PLAYER_MENTOR_ACCEPT {\"id\":1004}", "PLAYER_MENTOR_KICK {\"id\":1004}", "PLAYER_MENTOR_TASK {}", "PLAYER_MENTOR_AWAY {}" },
            ClanTests.Sent(mark, "PLAYER_MENTOR_"));
        GameScene.ToTitle();
    }
}
