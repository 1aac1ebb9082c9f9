public enum CmdType
{
    SwitchTo,
    SwitchBack,
    PopUp,
    PopDown,
}
