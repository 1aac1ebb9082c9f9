using System.Linq;
using UnityEngine;
using Xunit;

// The mail box from the lobby's mail button; the stand-in's mail (data/replies/PLAYER_MAIL_LIST.json): a gift
// of gold (5) and a poll of three options (6).
public class MailTests
{
    [Fact]
    public void MailIsReadItsGiftClaimedThenDeletedAndAPollVoted()
    {
        Localization.LoadCSV("KEY,English\nmail_vote_result,{0}: {1}");
        LobbyPage lobby = ClanTests.FreshLobby();
        int mark = GameScene.server.Requests.Count;
        GameScene.Tap(lobby.GetComponentsInChildren<ActivityCell>().Single(c => c.GetButtonType() == ActivityCell.TopButtonType.TopMail).icon_btn);
        var box = MyPage.root.currentPopup.GetComponent<MainWin>();
        MailCell[] cells = null;
        Assert.True(GameScene.FramesUntil(() => (cells = box.mailList.GetComponentsInChildren<MailCell>()).Length == 2));
        Assert.Equal(new[] { "Poll", "Gift" }, cells.Select(c => c.lblTitle.text));
        MailCell gift = cells[1], poll = cells[0];
        Assert.Equal(("mail_icon_unread", true), (gift.sprMailIcon.spriteName, gift.sprBonusIcon.gameObject.activeSelf));

        GameScene.server.NextReply("PLAYER_MAIL_READ", "{\"playerData\":{\"mailFlag\":{\"5\":{\"read\":true}}}}");
        UICamera.Tap(gift.gameObject);
        MailContent content = box.mailContent;
        Assert.Equal(("Gift", "For you"), (content.lblTitle.text, content.lblContent.text));
        Assert.True(GameScene.FramesUntil(() => gift.sprMailIcon.spriteName == "mail_icon_read"));
        Assert.True(content.rewards.gameObject.activeSelf && !content.btnDelete.gameObject.activeSelf);
        GameScene.server.NextReply("PLAYER_MAIL_BONUS", "{\"playerData\":{\"mailFlag\":{\"5\":{\"read\":true,\"bonus\":true}}}}");
        GameScene.Tap(content.btnGet);
        Assert.True(GameScene.FramesUntil(() => content.btnDelete.gameObject.activeSelf && !content.rewards.gameObject.activeSelf));
        Assert.False(gift.sprBonusIcon.gameObject.activeSelf);
        GameScene.Tap(content.btnDelete);
        Assert.True(GameScene.FramesUntil(() => !gift.gameObject.activeSelf && !content.gameObject.activeSelf));

        // the poll's choices until the player votes, then the counts in their place
        UICamera.Tap(poll.gameObject);
        Assert.True(content.uitoggleGroup.gameObject.activeSelf);
        Assert.Equal(3, content.uitoggleGroup.spr_toggles.Count(t => t.gameObject.activeSelf));
        GameScene.Tap(content.uitoggleGroup.spr_toggles[2]);
        GameScene.server.NextReply("PLAYER_MAIL_VOTE", "{\"data\":{\"6\":{\"1\":4,\"2\":1,\"3\":0}}}");
        GameScene.Tap(content.btnVote);
        Assert.True(GameScene.FramesUntil(() => !content.uitoggleGroup.gameObject.activeSelf));
        Assert.Equal("Pick one 1: 4  2: 1  3: 0  ", content.lblContent.text);
        Assert.Equal(new[] { "PLAYER_MAIL_READ {\"id\":5}", "PLAYER_MAIL_BONUS {\"id\":5}", "PLAYER_MAIL_DELETE {\"id\":5}",
            "PLAYER_MAIL_READ {\"id\":6}", "PLAYER_MAIL_VOTE {\"id\":6,\"option\":3}" }, ClanTests.Sent(mark, "PLAYER_MAIL_").Where(s => !s.Contains("LIST")));
    }
}
