public class ItemProperty
{
    public int id;
    public string name;
    public string type;
    public string icon;
    public string font;
    public string desc;
    public int level;
    public int max;
    public int sale;
    public int useable;
    public string value; // 参数 json

    private KeyValueDic param;

    private KeyValueDic Param
    {
        get
        {
            if (param == null)
                param = KeyValueDic.CreateFromJson(value);
            return param;
        }
    }

    public string GetDescribtion()
    {
        return Localization.Get(desc);
    }

    public T GetValue<T>(string key, T defaultValue = default(T))
    {
        return Param.GetValue<T>(key, defaultValue);
    }

    public float GetValue(string key, float defaultValue)
    {
        return Param.GetValue(key, defaultValue);
    }
}
