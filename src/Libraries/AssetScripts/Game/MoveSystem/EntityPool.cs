using System.Collections.Generic;

// 移动节点的对象池
public class EntityPool : Singleton<EntityPool>
{
	private readonly Stack<MoveEntityNode> pool = new Stack<MoveEntityNode>();

	public MoveEntityNode Obtain()
	{
		return pool.Count > 0 ? pool.Pop() : new MoveEntityNode();
	}

	public void Release(MoveEntityNode node)
	{
		node.selfTroop = null;
		node.prev = null;
		node.next = null;
		pool.Push(node);
	}
}
