// 挂在兵种身上的效果(减速、沉默、隐身、自动回血...), 随兵种每帧更新, 兵种死亡时移除
public interface ITroopComponent : IUnifyComponent
{
	void OnDie();
}
