// 带种子的随机数, 同一种子在每台机器上给出同一序列(联机同步用)
public class RandomIns
{
    private uint seed;

    public RandomIns(int seed)
    {
        this.seed = (uint)seed;
    }

    // [min, max)
    public int Range(int min, int max)
    {
        seed = seed * 1103515245u + 12345u;
        return min + (int)((seed >> 16) % (uint)(max - min));
    }
}
