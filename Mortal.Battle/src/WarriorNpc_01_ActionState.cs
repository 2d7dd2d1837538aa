/*
 * On entry, sets CanTransition, triggers the character's idle animation and calls
 * SetActionRandomValue on the WarriorNpc_01 given to the constructor.
 */
namespace Mortal.Battle
{
    public class WarriorNpc_01_ActionState : State
    {
        private readonly NpcCharacter _character;
        private WarriorNpc_01 _npc;

        public WarriorNpc_01_ActionState(NpcCharacter character, WarriorNpc_01 npc)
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
