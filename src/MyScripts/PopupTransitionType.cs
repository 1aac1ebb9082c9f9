public enum PopupTransitionType
{
    None,
}
