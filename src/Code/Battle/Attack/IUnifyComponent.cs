// 以统一的时间步更新的对象
public interface IUnifyComponent
{
	void UpdateUnify(float deltaTime);
}
