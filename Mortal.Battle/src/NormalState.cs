/*
 * Idle state for an NPC: entry opens transitions at once and triggers the idle animation, and it
 * overrides no update.
 */
namespace Mortal.Battle
{
    public class NormalState : State
    {
        private NpcCharacter _character;
        public NormalState(NpcCharacter character)
        {
            _character = character;
        }

        public override void OnEnter()
        {
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();
        }
    }
}
