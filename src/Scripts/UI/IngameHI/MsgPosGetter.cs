using UnityEngine;

/// <summary>
/// 给飘过的聊天文字分配一条空闲的横道, 避免重叠; 文字越长占用越久
/// </summary>
public class MsgPosGetter
{
    const float TOP_Y = 140f;
    const float LANE_HEIGHT = 40f;
    const float SECONDS_PER_CHAR = 0.15f;
    const float MIN_SECONDS = 2f;

    float[] busyUntil = new float[5];

    public float GetPosY(string msg)
    {
        int lane = 0;
        for (int i = 0; i < busyUntil.Length; i++)
        {
            if (busyUntil[i] <= Time.time)
            {
                lane = i;
                break;
            }
            if (busyUntil[i] < busyUntil[lane])
            {
                lane = i;
            }
        }
        busyUntil[lane] = Mathf.Max(busyUntil[lane], Time.time) + Mathf.Max(MIN_SECONDS, msg.Length * SECONDS_PER_CHAR);
        return TOP_Y - lane * LANE_HEIGHT;
    }

    public void Reset()
    {
        for (int i = 0; i < busyUntil.Length; i++)
        {
            busyUntil[i] = 0f;
        }
    }
}
