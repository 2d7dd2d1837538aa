/*
 * Forced-attack state: on entry it marks the NPC as busy and, if a target exists, turns toward it
 * and starts the warrior's second attack animation. The FinishAction transition takes the NPC out
 * of this state back to action.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpc_03_ForceAttackState : State
    {
        private readonly NpcCharacter _character;
        private WarriorNpc_03 _npc;
        private Vector3 _direction;
        private int _originLayer;

        public WarriorNpc_03_ForceAttackState(NpcCharacter character, WarriorNpc_03 npc)
        {
            _character = character;
            _npc = npc;
        }
        public override void OnEnter()
        {
            _character.ActionProcessing = true;
            if (_character.CurrentTarget != null)
            {
                _character.TowardTarget();
                _npc.Attack2();
            }
        }
    }
}
