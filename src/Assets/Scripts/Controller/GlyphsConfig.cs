public class GlyphsConfig
{
    public int id;
    public int troop;
    public int compose;
    public float[] values;

    public GlyphsConfig(GlyphsRawConfig raw)
    {
        id = raw.id;
        troop = raw.troop;
        compose = raw.compose;
        string[] parts = raw.value.Split('|');
        values = new float[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            values[i] = float.Parse(parts[i], System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
