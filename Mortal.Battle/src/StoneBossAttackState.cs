/*
 * Starts the stone boss's basic attack. On entry it marks the NPC as busy; with a current target,
 * it turns the NPC toward the target and fires the first attack.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossAttackState : State
    {
        private readonly NpcCharacter _character;
        private StoneBossNpc         _npc;
        private CharacterHealth        _targetHealth;

        public StoneBossAttackState(NpcCharacter character, StoneBossNpc npc) { _character = character; _npc = npc; }

        public override void OnEnter()
        {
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
