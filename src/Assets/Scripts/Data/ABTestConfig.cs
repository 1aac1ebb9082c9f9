public static class ABTestConfig
{
    // 分组由 MyABTest 按玩家ID算出, 客户端不读这张表
    public static void OnConfigUpdated(string key)
    {
    }
}
