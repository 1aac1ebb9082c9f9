public enum SwitchTransitionType
{
    None,
}
