/*
 * Starts the stone boss's melee attack: the character is flagged as busy, and only with a target
 * is its health cached, the character turned toward it and the attack animation triggered.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossAttackState : State
    {
        private readonly NpcCharacter _character;
        private StoneBossNpc _npc;
        private CharacterHealth _targetHealth;

        public StoneBossAttackState(NpcCharacter character, StoneBossNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            // Set before the target check, so it stays raised even when no target exists.
            _character.ActionProcessing = true;

            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();

                _character.TowardTarget();
                _npc.Attack();
            }
        }
    }
}
