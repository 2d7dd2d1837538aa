/*
 * Opens the boss's first attack. On entry it marks the NPC as busy; with a current target, it
 * turns the NPC toward the target and fires the first attack trigger.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_05_Attack_1_State : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_05             _npc;
        private CharacterHealth        _targetHealth;
        private Vector3                _groundPosition;
        private Vector3                _direction;
        private int                    _originLayer;

        public BossNpc_05_Attack_1_State(NpcCharacter character, BossNpc_05 npc) { _character = character; _npc = npc; }

        public override void OnEnter()
        {
            // FinishAction moves on to the action state only once this flag is false again.
            _character.ActionProcessing = true;

            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();

                _character.TowardTarget();

                _npc.Attack1();
            }
        }
    }
}
