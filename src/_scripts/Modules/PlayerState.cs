//好友的状态
public enum PlayerState
{
    IDLE,
    ENLIST,
    PRIVATE,
    PLAYING,
    RESULT,
}
