/*
 * Starts the stone throw: locks transitions, flags the action as running, turns toward the target
 * and triggers the throw animation, whose event later fires the launchers.
 */
namespace Mortal.Battle
{
    public class StoneBossThrowStoneState : State
    {
        private readonly NpcCharacter _character;
        private StoneBossNpc _npc;

        public StoneBossThrowStoneState(NpcCharacter character, StoneBossNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;
            _character.TowardTarget();
            _npc.ThrowStone();
        }
    }
}
