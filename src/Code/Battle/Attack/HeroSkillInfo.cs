//兵种技能的配置(json 对象), 如 {"id":101,"range":0.5}
public class HeroSkillInfo : KeyValueDic
{
}
