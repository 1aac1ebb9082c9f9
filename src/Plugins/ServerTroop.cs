/*
 * Pooled troop record, filled either from plain values or by unpacking a server integer, with
 * optional manual coordinates.
 */
using System.Collections.Generic;

public class ServerTroop : IPoolable
{
    public int id;
    public int type;
    public int position;
    public int custom;
    public float[] manual;

    private ServerTroop ()
    {
    }

    public void Init(int id, int type, int position, int custom)
    {
        this.id = id;
        this.type = type;
        this.position = position;
        this.custom = custom;
    }

    /// <summary>
    /// Bit layout: id in bits 31–16, custom in 15–12, type in 11–3, position in 2–0. For example, u
    /// = 466987 = (7&lt;&lt;16)|(2&lt;&lt;12)|(5&lt;&lt;3)|3 gives id 7, custom 2, type 5, position
    /// 3.
    /// </summary>
    public void Init(uint u)
    {
        uint id = u >> 16;
        uint custom = (u >> 12) & 15;
        uint type = (u >> 3) & 511;
        uint position = u & 7;
        Init((int)id, (int)type, (int)position, (int)custom);
    }

    public void InitManual(uint u, uint x, uint y)
    {
        Init(u);
        manual = new float[2];
        // Each coordinate is scaled by 1/10000 and shifted by -100: x = 1005000 gives 0.5, and x =
        // 0 gives -100.
        manual[0] = x / 10000f - 100;
        manual[1] = y / 10000f - 100;
    }

	static Queue<ServerTroop> pool = new Queue<ServerTroop>(GlobalConfig.UNITS_MAX_NUMBER+100);

	public static ServerTroop Obtain ()
	{
		lock (pool)
		{
			if (pool.Count == 0)
			{
				return new ServerTroop();
			}
			else
			{
				return pool.Dequeue();
			}
		}
	}

	public void Release ()
	{
		lock (pool)
		{
            // Cleared so a troop reused through plain Init does not keep an old manual position.
            manual = null;
			pool.Enqueue(this);
		}
	}
}
