// 自由落体的重力加速度(配置 global_gravity), 抛物线路径使用
public static class FreeFallCom
{
	public static float globalG = -9.8f;
}
