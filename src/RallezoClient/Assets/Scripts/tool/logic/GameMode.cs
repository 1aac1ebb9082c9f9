public enum GameMode
{
    MODE_1V1 = 1,
    MODE_2V2 = 2,
}
