// 兵种的主行为(找目标、攻击), 由 TroopNormal 等实现; 锁定期间(毫秒)不行动
public abstract class MainBehaviour
{
    public Troop target;
    protected int lockTime;

    public bool isLock
    {
        get { return lockTime > 0; }
    }

    public abstract void Init(Troop troop, EnetityInfo info);

    public virtual void Update(Troop troop, float deltaTime)
    {
        if (lockTime > 0)
        {
            lockTime -= MyUtils.FloatToFixed(deltaTime);
        }
    }

    public virtual void ClearTarget()
    {
        target = null;
    }

    public virtual void SetLockTime(int time)
    {
        lockTime = time;
    }

    public abstract void OnWeaponSpeedChanged(int weaponSpeedFixed);

    public abstract void Release();
}
