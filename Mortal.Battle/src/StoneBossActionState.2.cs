/*
 * Decision point for the stone boss: entry allows transitions, idles the animation and rolls both
 * random values that StoneBossStateTransition compares with the boss's rates to pick the next
 * state.
 */
namespace Mortal.Battle
{
    public class StoneBossActionState : State
    {
        private readonly NpcCharacter _character;
        private StoneBossNpc _npc;

        public StoneBossActionState(NpcCharacter character, StoneBossNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            // 初始時和衝刺後可轉移狀態
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();
            _npc.SetAttackRandomValue();
            _npc.SetActionRandomValue();
        }
    }
}
