public enum ItemExType
{
    ChestCrasher = 12,
    ChestKey = 52,
}
