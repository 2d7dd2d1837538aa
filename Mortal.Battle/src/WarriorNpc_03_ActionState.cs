/*
 * Decision hub for this warrior: on entry it allows transitions, plays the idle animation and
 * draws the ActionRandomValue that the attack checks compare against UseActionRate1.
 */
namespace Mortal.Battle
{
    public class WarriorNpc_03_ActionState : State
    {
        private readonly NpcCharacter _character;
    
        private WarriorNpc_03 _npc;

        public WarriorNpc_03_ActionState(NpcCharacter character, WarriorNpc_03 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = true;
            _character.Character.Animation.TriggerIdle();
            // A fresh roll on every entry means each pass through this state can choose a
            // different attack.
            _npc.SetActionRandomValue();
        }
    }
}
