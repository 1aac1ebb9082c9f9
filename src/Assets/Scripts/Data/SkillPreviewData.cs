// 英雄技能预览的布置
public class SkillPreviewData
{
    public int id;       // 英雄
    public float x;
    public int e_h_id;   // 敌方英雄
    public float e_h_x;
    public int e_t_id;   // 敌方兵种
    public int e_t_num;
    public float e_t_x;
    public float c_x;    // 镜头
    public float ppm;
    public float w_time; // 放技能前等待
    public float r_time; // 一轮时长
}
