/*
 * Starts a boss attack: the character is flagged as busy with an action, and only when a target
 * exists is its health cached, the character turned toward it and the attack triggered.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_04_AttackState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_04 _npc;
        private CharacterHealth _targetHealth;

        public BossNpc_04_AttackState(NpcCharacter character, BossNpc_04 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            // Raised before the target check, so the flag is set even when there is no target.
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
