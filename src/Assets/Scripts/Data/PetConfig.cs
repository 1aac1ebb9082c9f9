public static class PetConfig
{
    public static PetProperty[] properties = new PetProperty[0];

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("petconfig"))
        {
            properties = Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<PetProperty>();
        }
    }

    public static PetProperty GetProperty(int id)
    {
        return System.Array.Find(properties, p => p.id == id);
    }
}
