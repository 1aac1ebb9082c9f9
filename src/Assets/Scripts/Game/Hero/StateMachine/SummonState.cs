/*
 * Hero skill state that summons a set number of units near enemies over time. Init fixes the
 * search rectangle, the summon count for the skill level, the unit info and the units' lifetime.
 * Enter switches to the looping Summon sub-state, and Update spawns one unit every 0.2s until the
 * count runs out. It then marks the state over and hands the troop to a skill_out AnimState. Only
 * the room master spawns: online it sends a sync request, offline it creates the unit with an
 * entrance effect and a lifetime. The shared lookTargets set makes the camera look at each
 * player's first summon per cast.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SummonState : StateBase {
    // 所需特效: Particles/Amy_of_the_Dead, Particles/devil_fire, Particles/ghost_bind
    private enum SubState {
        NotInit,
        Summon,
        End,
    }
    private SubState state;
    private Troop selfTroop;
    private Rect detectionRange;
    /// <summary>
    /// 召唤次数
    /// </summary>
    private int summonTimes;
    /// <summary>
    /// 召唤间隔
    /// </summary>
    private float interval;
    private const float SUMMON_INTERVAL = 0.2f;
    private List<Troop> _tempTroopList = new List<Troop>();
    private EnetityInfo summonEntity;
    private GameObject go_vfx_1;
    private GameObject go_vfx_2;
    private float liveTime;
    
    private static HashSet<int> lookTargets = new System.Collections.Generic.HashSet<int>();
    
    public void Init(Troop self, ActiveSkillInfo info, int skillLV, GameObject vfx1, GameObject vfx2) {
        _priority = 10;
        _isOver = false;
        go_vfx_1 = vfx1;
        go_vfx_2 = vfx2;
        
        selfTroop = self;
        state = SubState.NotInit;
        
        float range    = info.range;
        liveTime    = info.paramDic.GetValue<float>("time", 0f);
        // The rectangle is centred on the caster at Init time and does not follow it later; for
        // example caster (2, 1) with range 0.5 covers x 1.5 to 2.5 and y 0.5 to 1.5.
        detectionRange = new Rect(self._x - range, self._y - range, range * 2, range * 2);
        // The table is indexed by skillLV - 1, so skillLV must be 1 or more and within the table's
        // length.
        summonTimes = (int)(float)info.evo_real_param[skillLV - 1];
        summonEntity = HeroActiveSkillHelper.GetSummonEntity((int)info.skillID, skillLV);
        interval = 0f;

        // Marks this player so AddSummonState points the camera at its first summoned unit.
        if (!lookTargets.Contains((int)self.playerID)) {
            lookTargets.Add((int)self.playerID);
        }
    }
    
    public override void Enter() {
        SetSubState(SubState.Summon);
    }
    
    public override void Leave() {
        GameCamera.instance.SkillUnlockCamera((int)selfTroop.playerID);
    }

    protected override void Reset() {
        base.Reset();
        if (go_vfx_1 != null) {
            GameObject.Destroy(go_vfx_1);
            go_vfx_1 = null;
        }
        if (go_vfx_2 != null) {
            GameObject.Destroy(go_vfx_2);
            go_vfx_2 = null;
        }

        // Also removes any remaining named particle children from the caster, besides the two
        // effects passed to Init.
        Transform[] transs = selfTroop.GetComponentsInChildren<Transform>();
        foreach (Transform t in transs) {
            if (t.name.Equals("Particles/Amy_of_the_Dead") || t.name.Equals("Particles/ghost_bind")) {
                GameObject.Destroy(t.gameObject);
            }
        }

        selfTroop = null;
        _tempTroopList.Clear();
        if (summonEntity != null) {
            summonEntity.Release();
            summonEntity = null;
        }
    }
    
    private void SetSubState(SubState newState) {
        // Setting the same sub-state again is ignored, so the loop animation is not restarted.
        if (state == newState) {
            return;
        }
        state = newState;
        
        switch (state) {
            case SubState.Summon: {
                selfTroop.play("skill_loop");
                interval = 0f;
            }
            break;
            
            case SubState.End: {
                _isOver = true;
                // A pooled AnimState is reused when one is available; the -1 time is passed
                // through to AnimState.
                AnimState ase = (AnimState) StateBase.Obtain(typeof(AnimState));
                if (ase == null) {
                    ase = new AnimState();
                }
                ase.Init(selfTroop, new string[] {"skill_out"});
                ase.SetTime(new float[] {-1});
                selfTroop.SwitchState(ase);
            }
            break;
        }
    }
    
    // MARK: - Update

    public override void Update(float deltaTime) {
        if (state == SubState.Summon) {
            updateSummon(deltaTime);
        }
    }

    private void updateSummon(float deltaTime) {
        // interval starts at 0, so the first summon comes on the first Update. Adding 0.2 keeps
        // the remainder: with 0.05s frames the next summon comes five frames later, when interval
        // drops below 0.
        interval -= deltaTime;
        if (interval < 0f) {
            if (RoomData.isRoomMaster) {
                summon();
            }
            interval += SUMMON_INTERVAL;
            // The count drops on every client, not only the room master, so all of them end the
            // skill after the same number of ticks.
            summonTimes--;
            if (summonTimes <= 0) {
                SetSubState(SubState.End);
            }
        }
    }

    private void summon() {
        bool isOnline = RoomData.isOnlineGame;
        Troop around = findTargetEnemty();
        
        if (isOnline) {
            // Sends the target's netId, or null when no enemy is in range.
            int[] posArray = around != null ? new int[] {(int) around.netId} : null;
            RoomClient.instance.SyncSkillEntity((int) selfTroop.playerID, posArray, null);
        } else {
            // 本地需要添加自己,在线雷达会收到自己的同步,本地模式需要添加
            Troop objTroop = SummonEntity((int)selfTroop.playerID, -1, summonEntity, around);
            AddSummonState(objTroop);
            AddLifeTime(objTroop, liveTime);
        }

    }

    /// <summary>
    /// 以detectionRange为范围，随机选取一个敌方单位作为攻击目标
    /// </summary>
    private Troop findTargetEnemty() {
        // Candidates come from the opposing team, skipping bosses, dead or untargetable troops and
        // those outside the rectangle; one of the rest is picked uniformly.
        List<Troop> teams = selfTroop.isLeft ? DFE.instance.teamB : DFE.instance.teamA;
        _tempTroopList.Clear();
        foreach (Troop troop in teams) {
            if (troop.isBoss || !troop.isAlive || troop.untargetable) {
                continue;
            }
            if (!detectionRange.Contains(troop.transform.position)) {
                continue;
            }
            _tempTroopList.Add(troop);
        }
        if (_tempTroopList.Count == 0) {
            return null;
        }
        int randomIndex = UnityEngine.Random.Range(0, _tempTroopList.Count); 
        return _tempTroopList[randomIndex];
    }

    
    public static Troop SummonEntity(int playerID, int netID, EnetityInfo info, Troop aroundTarget) {
        Troop troop = DFE.instance.CreateUnit(playerID, netID, info);
        if (aroundTarget != null) {
            // The unit is placed on a circle of radius 0.19 around the target at a random angle;
            // with no target it keeps whatever position CreateUnit gave it.
            const float OFFSET = 0.190f;
            float angle = UnityEngine.Random.Range(0, Mathf.PI * 2);
            float x = aroundTarget._x + Mathf.Cos(angle) * OFFSET;
            float y = aroundTarget._y + Mathf.Sin(angle) * OFFSET;
            troop.SetInitPosition(x, y);
        }
        return troop;
    }

    public static void AddSummonState(Troop troop) {
        if (troop == null) {
            return;
        }
        SpecialEnterState ase = StateBase.Obtain(typeof(SpecialEnterState)) as SpecialEnterState;
        if (ase == null) {
            ase = new SpecialEnterState();
        }
        ase.Init(troop, "Particles/devil_fire");
        troop.SwitchState(ase);

        // The id is removed after the first look, so later summons in the same cast do not move
        // the camera.
        if (lookTargets.Contains((int)troop.playerID)) {
            GameCamera.instance.SkillLookAt((int) troop.playerID, troop.transform.position, 0.1f);
            lookTargets.Remove((int)troop.playerID);
        }
    }

    public static void AddLifeTime(Troop troop, float lifeTime) {
        if (troop == null) {
            return;
        }
        
        // An existing AutoDie is reused and re-initialised; liveTime is 0 when the skill has no
        // "time" parameter.
        AutoDie ad = troop.FindTroopComponent(typeof (AutoDie)) as AutoDie;
        if (ad == null) {
            ad = PoolBase<AutoDie>.Obtain();
            troop.PushTroopComponent(ad);
        }
        ad.Init(troop, lifeTime);
    }
}
