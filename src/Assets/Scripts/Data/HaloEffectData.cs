using System.Collections.Generic;

public class HaloEffectData
{
    public int id;
    public List<int> energyList; // 各进化等级所需能量
    public List<AHaloEffect> effectList;

    public int GetEvoLv(int energy)
    {
        int lv = 0;
        while (lv < energyList.Count && energy >= energyList[lv])
        {
            lv++;
        }
        return lv;
    }
}
