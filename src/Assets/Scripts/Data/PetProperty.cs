public class PetProperty
{
    public int id;
    public string name;
    public string lib;      // 动画库
    public string shadow;
    public float distance;  // 离英雄的距离
    public float high;
    public bool displayEnable;
    public bool purchaseEnable;
}
