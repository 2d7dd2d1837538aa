using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Transition predicates for the neutral NPC, reading rolls and settings from `NeutralNpc_01`
    /// and timing from `NpcCharacter`.
    /// </summary>
    public class NeutralNpcStateTransition_01
    {
        private NpcCharacter _character;
        private readonly NeutralNpc_01 _npc;

        public NeutralNpcStateTransition_01(NpcCharacter character, NeutralNpc_01 npc)
        {
            _character = character;
            _npc = npc;
        }

        public bool UseMoveAction()
        {
            // With `UseMoveAction` 0.5: a roll of 0.3 or exactly 0.5 chooses move, and 0.7 chooses
            // flee.
            return _npc.ActionRandomValue_1 <= _npc.UseMoveAction;
        }

        public bool UseFleeAction()
        {
            return _npc.ActionRandomValue_1 > _npc.UseMoveAction;
        }

        public bool FinishMove()
        {
            // `CurrentDodgeTime` is stamped when the move state is entered; with a 2 s duration,
            // moving ends once more than 2 s have passed.
            return Time.time - _character.CurrentDodgeTime > _npc.FleeMoveDuraion;
        }
    }
}
