using System.Collections;
using System.Collections.Generic;

public class ItemConfig : Singleton<ItemConfig>, IEnumerable<KeyValuePair<int, ItemProperty>>
{
    private static Dictionary<int, ItemProperty> items = new Dictionary<int, ItemProperty>();

    public static void OnConfigUpdated(string key)
    {
        if (key.Equals("itemconfig"))
        {
            items.Clear();
            foreach (var item in Singleton<ConfigManager>.Instance.GetConfig(key).ToClassArray<ItemProperty>())
            {
                items[item.id] = item;
            }
        }
    }

    public ItemProperty GetItemProperty(int id)
    {
        ItemProperty item;
        items.TryGetValue(id, out item);
        return item;
    }

    public IEnumerator<KeyValuePair<int, ItemProperty>> GetEnumerator()
    {
        return items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
