/*
 * Forced-attack state for this warrior: on entry it marks the npc as processing an action and,
 * when a target exists, turns toward it and triggers the second attack. The state machine leaves
 * this state when FinishAction reports completion.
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
            
            // With no target, only ActionProcessing is set and no attack is triggered.
            if(_character.CurrentTarget != null)
            {
                _character.TowardTarget();
                
                _npc.Attack2();
            }
        }
    }
}
