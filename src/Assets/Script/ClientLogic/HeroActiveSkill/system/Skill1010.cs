/// <summary>
/// Skill 1010 - jump attack.
/// The hero jumps onto the densest group of enemy troops and slams them, a number of times from the evolve level (JumpAttackState).
/// </summary>
public class Skill1010
{
    public static void InitAttack(Troop hero)
    {
        ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)hero.troopId);
        JumpAttackState state = StateBase.Obtain(typeof(JumpAttackState)) as JumpAttackState;
        if (state == null)
            state = new JumpAttackState();
        state.Init(hero, info, hero.skillLv);
        hero.SwitchState(state);
    }
}
