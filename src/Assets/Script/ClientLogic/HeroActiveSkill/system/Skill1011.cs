using UnityEngine;

/// <summary>
/// Skill 1011 - army of the dead.
/// The hero summons skeleton knights next to enemy troops in range, a number of them from the evolve level (SummonState).
/// </summary>
public class Skill1011
{
    public static void InitAttack(Troop hero)
    {
        ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);
        SummonState state = StateBase.Obtain(typeof(SummonState)) as SummonState;
        if (state == null)
            state = new SummonState();
        GameObject vfx1 = GameObjectPool.Instantiate("Particles/Amy_of_the_Dead", hero.transform, Vector3.zero);
        GameObject vfx2 = GameObjectPool.Instantiate("Particles/ghost_bind", hero.transform, Vector3.zero);
        state.Init(hero, info, hero.skillLv, vfx1, vfx2);
        hero.SwitchState(state);
        SoundManager.PlaySFX("Sounds/sfx/skill_1011_effect_1");
    }
}
