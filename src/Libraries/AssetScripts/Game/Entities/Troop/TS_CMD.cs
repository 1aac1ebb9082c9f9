// 兵种技能对事件的响应指令
public enum TS_CMD
{
	NONE,
	RESIST_HIT,				//抵挡这次伤害/致死
	REVIVE,					//复活
	SLOW_DOWN_TARGET,		//减速目标
	UPDATE_2_CUSTOM_NUM,	//更新自定义数值
}
