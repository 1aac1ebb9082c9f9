public static class EmbattlePVEConfig
{
    // 布阵PVE的数据都随玩家数据下发, 客户端不读这张表
    public static void OnConfigUpdated(string key)
    {
    }
}
