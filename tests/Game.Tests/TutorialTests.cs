using UnityEngine;
using Xunit;

public class TutorialTests : System.IDisposable
{
    public void Dispose() { SingleGame.Leave(); }

    [Fact]
    public void ABattleTutorialIsSkippedByItsButtonAndItsStepsAdvanceOnTheirNotifications()
    {
        IngamePage page = SingleGame.Start();
        // the game's clock (real time) past the skill's cool down, which the tutorial's last step waits for
        Assert.True(GameScene.FramesUntil(() => DFE.instance.gametimeSinceStartup > Grid.GetGameConfig("skill_cool_down")));
        Assert.False(TutorialManager.Instance.InTutorial); // the game's TUTORIAL_CHECK starts none: they all need the server
        TutorialCanvas canvas = Object.FindObjectOfType<TutorialCanvas>();
        ITutorial tutorial = TutorialManager.Instance.FindTutorial(TutorialSimpleBattle_v2.TUTORIALID);
        TutorialManager.Instance.SwitchTutorial(tutorial);
        tutorial.Play();
        SingleGame.Until(() => canvas.lbl_text.text == "tutorial-force-match-3");
        UICamera.Tap(canvas.btn_skip.gameObject);
        Assert.False(TutorialManager.Instance.InTutorial);
        Assert.True(TutorialManager.Instance.IsTutorialFinished(TutorialSimpleBattle_v2.TUTORIALID));

        TutorialManager.Instance.SwitchTutorial(tutorial);
        tutorial.Play();
        SingleGame.Until(() => canvas.lbl_text.text == "tutorial-force-match-3");
        UICamera.Tap(page.btnz[0].gameObject);
        SingleGame.Until(() => canvas.lbl_text.text == "tutorial-force-match-4");
        UICamera.Tap(page.btnz[1].gameObject);
        GameScene.Frames(30);
        Assert.Equal("tutorial-force-match-4", canvas.lbl_text.text);
        UICamera.Tap(page.btnz[2].gameObject);
        SingleGame.Until(() => canvas.lbl_text.text == "tutorial-force-match-5");
        Assert.Same(TutorialCanvas.UIContainer.transform, page.btnz[2].transform.parent);
        for (int step = 6; step <= 8; step++)
        {
            UICamera.Tap(canvas.spr_cover.gameObject);
            SingleGame.Until(() => canvas.lbl_text.text == "tutorial-force-match-" + step);
        }
        UICamera.Tap(canvas.spr_cover.gameObject);
        SingleGame.Until(() => !TutorialManager.Instance.InTutorial);
        Assert.Same(page.tempBtn.transform.parent, page.btnz[2].transform.parent);
    }
}
