/// <summary>
/// 一个新手引导: TutorialManager 按条件触发(IsTriggered), Play 开始, 每帧 Update, Skip/Reset 结束;
/// 结束时引导自己发 TUTORIAL_FINISH
/// </summary>
public interface ITutorial
{
    int GetTutorialID();
    void Reset();
    bool IsTriggered(int condition);
    void Play();
    void Update();
    void Skip();
}
