// 一个兵种在移动系统中的节点: 速度(定点/帧, 每秒50帧), 目的地, 自动移动计数(<0 暂停)
public class MoveEntityNode
{
	public enum State
	{
		none,
		move,
		stand,
	}

	public Troop selfTroop;
	public MoveEntityNode prev;
	public MoveEntityNode next;
	public int speed;
	public int autoMoveFlag;
	public State lastState;
	public int destX;
	public int destY;

	public void Initial(int x, int y)
	{
		autoMoveFlag = 0;
		StartMove(x, y);
	}

	// 从当前位置重新开始, 等待行为给出目的地
	public void StartMove(int x, int y)
	{
		destX = x;
		destY = y;
		lastState = State.none;
	}

	public void MoveTo(int x, int y)
	{
		destX = x;
		destY = y;
		lastState = State.move;
	}

	public void Stand()
	{
		destX = selfTroop._fixedX;
		destY = selfTroop._fixedY;
		lastState = State.stand;
	}
}
