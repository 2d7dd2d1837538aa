/*
 * Idle state BigTang returns to between moves: it allows transitions, plays idle and rerolls the
 * random value that CheckKick and CheckJump later compare against UseActionRate1.
 */
namespace Mortal.Battle
{
    public class BigTangNpcActionState : State
    {
        private readonly NpcCharacter _character;
        private BigTangNpc _npc;

        public BigTangNpcActionState(NpcCharacter character, BigTangNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();
            _npc.SetActionRandomValue();
        }
    }
}
