using UnityEngine;

namespace Game.MoveSystem
{
	// 左右两队兵种的移动模拟: 节点走向目的地, 同队之间保持间距
	public class MoveSystem : Singleton<MoveSystem>
	{
		private const int FRAME_RATE = 50;

		private readonly MoveEntityNode[] heads = { new MoveEntityNode(), new MoveEntityNode() };

		public void AddNode(MoveEntityNode node, bool isLeft)
		{
			MoveEntityNode head = heads[isLeft ? 0 : 1];
			node.prev = head;
			node.next = head.next;
			if (head.next != null)
			{
				head.next.prev = node;
			}
			head.next = node;
		}

		public void RemoveNode(MoveEntityNode node)
		{
			node.prev.next = node.next;
			if (node.next != null)
			{
				node.next.prev = node.prev;
			}
			Singleton<EntityPool>.Instance.Release(node);
		}

		// 模拟随运行中的战斗每帧进行 (DFE.Update 调 Test; 回放不调本方法), 开始时无须准备
		public void StartSimulate()
		{
		}

		public void EndSimulate()
		{
			for (int i = 0; i < heads.Length; i++)
			{
				while (heads[i].next != null)
				{
					RemoveNode(heads[i].next);
				}
			}
		}

		// 每帧模拟一步
		public void Test()
		{
			float frames = Time.deltaTime * FRAME_RATE;
			for (int i = 0; i < heads.Length; i++)
			{
				for (MoveEntityNode node = heads[i].next; node != null; node = node.next)
				{
					StateBase state = node.selfTroop.otherState;
					if (node.lastState == MoveEntityNode.State.move && node.autoMoveFlag >= 0 && node.selfTroop.isAlive && (state == null || state.runInBackground))
					{
						Step(heads[i], node, frames);
					}
				}
			}
		}

		private void Step(MoveEntityNode head, MoveEntityNode node, float frames)
		{
			Troop troop = node.selfTroop;
			Vector2 d = new Vector2(node.destX - troop._fixedX, node.destY - troop._fixedY);
			float step = node.speed * frames;
			Vector2 pos = d.magnitude <= step ? new Vector2(node.destX, node.destY) : new Vector2(troop._fixedX, troop._fixedY) + d.normalized * step;

			//与同队其它兵种保持间距
			for (MoveEntityNode other = head.next; other != null; other = other.next)
			{
				if (other != node)
				{
					Push(ref pos, other);
				}
			}
			troop.fixedX = Mathf.RoundToInt(pos.x);
			troop.fixedY = Mathf.RoundToInt(pos.y);
		}

		private void Push(ref Vector2 pos, MoveEntityNode other)
		{
			if (!other.selfTroop.isAlive)
			{
				return;
			}
			Vector2 d = pos - new Vector2(other.selfTroop._fixedX, other.selfTroop._fixedY);
			float dist2 = d.x * d.x + d.y * d.y;
			if (dist2 > 0 && dist2 < Troop.spacing2_i)
			{
				pos += d.normalized * (Troop.spacing_i - d.magnitude);
			}
		}
	}
}
