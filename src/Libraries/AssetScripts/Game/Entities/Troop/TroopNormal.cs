using System.Collections.Generic;
using UnityEngine;

// 普通兵种的行为: 找最近的敌人(治疗兵找受伤的友军), 走到射程内, 按攻击间隔攻击
public class TroopNormal : MainBehaviour
{
	private static Stack<TroopNormal> pool = new Stack<TroopNormal>();

	private float weaponInterval;
	private float attackTimer;

	public static MainBehaviour Obtain()
	{
		return pool.Count > 0 ? pool.Pop() : new TroopNormal();
	}

	public override void Init(Troop troop, EnetityInfo info)
	{
		target = null;
		lockTime = 0;
		weaponInterval = troop.weaponSpeed;
		attackTimer = troop.attackDelay;
	}

	public override void OnWeaponSpeedChanged(int weaponSpeedFixed)
	{
		weaponInterval = MyUtils.FixedToFloat(weaponSpeedFixed);
	}

	public override void Release()
	{
		target = null;
		pool.Push(this);
	}

	public override void Update(Troop troop, float deltaTime)
	{
		base.Update(troop, deltaTime);
		//生命在伤害之外归零(到时死亡)
		if (troop.hp <= 0)
		{
			troop.die(-1);
			return;
		}
		attackTimer -= deltaTime;
		if (isLock || troop.moveNode == null)
		{
			return;
		}
		if (target == null || !target.isAlive || target.untargetable || (target.flagList == troop.flagList && target.hp >= target.maxHp))
		{
			target = FindTarget(troop);
		}
		MoveEntityNode node = troop.moveNode;
		if (target == null)
		{
			Stand(troop, node);
			return;
		}
		troop.FaceTarget();
		if (!InRange(troop, target))
		{
			if (node.lastState != MoveEntityNode.State.move)
			{
				troop.play("walk");
			}
			node.MoveTo(target._fixedX, target._fixedY);
			return;
		}
		Stand(troop, node);
		if (attackTimer <= 0)
		{
			attackTimer = weaponInterval;
			DoAttack(troop, target);
		}
	}

	private void Stand(Troop troop, MoveEntityNode node)
	{
		if (node.lastState != MoveEntityNode.State.stand)
		{
			node.Stand();
			troop.play("idle");
		}
	}

	private Troop FindTarget(Troop troop)
	{
		bool heal = troop.crtDamageType == Troop.DamageType.Heal;
		List<Troop> list = heal ? troop.flagList : troop.targetList;
		Troop best = null;
		long min = long.MaxValue;
		for (int i = 0; i < list.Count; i++)
		{
			Troop t = list[i];
			if (t == troop || !t.isAlive || t.untargetable || (heal && t.hp >= t.maxHp))
			{
				continue;
			}
			long dx = t._fixedX - troop._fixedX;
			long dy = t._fixedY - troop._fixedY;
			if (dx * dx + dy * dy < min)
			{
				min = dx * dx + dy * dy;
				best = t;
			}
		}
		return best;
	}

	private bool InRange(Troop troop, Troop other)
	{
		int dx = System.Math.Abs(other._fixedX - troop._fixedX);
		int dy = System.Math.Abs(other._fixedY - troop._fixedY);
		return dx <= troop.fireRangeXInt && dx >= troop.fireRangeMinInt && dy <= troop.fireRangeYInt;
	}

	// 伤害: 按目标护甲类型取轻/重攻击力, 加成后减去护甲, 暴击乘以暴击系数
	private void DoAttack(Troop troop, Troop other)
	{
		bool heavy = other.armorTypeID == 1;
		float damage = heavy ? (float)troop.damage2 : (float)troop.damage1;
		damage *= 1 + (float)troop.attack_factor + (heavy ? (float)troop.attack_heavy_factor : (float)troop.attack_lite_factor);
		if (other.isBoss)
		{
			damage *= 1 + (float)troop.attack_to_hero_factor - (float)other.anti_attack_to_hero_factor;
		}
		bool isCritical = false;
		if (troop.crtDamageType != Troop.DamageType.Heal)
		{
			damage = Mathf.Max(damage - (float)other.armor, 1f);
			isCritical = troop.ran.Range(0, 1000) < ((float)troop.critical - (float)other.anti_cri) * 1000;
			if (isCritical)
			{
				damage *= (float)Troop.criticalFactor - (float)other.anti_cri_damage;
			}
		}
		troop.play("attack");
		troop.PlayAttackSfx();
		Attack.InitAttackNormal(troop.wss, troop, other, damage, troop.crtDamageType, isCritical, troop.attackDelay, troop.hwss);
	}
}
