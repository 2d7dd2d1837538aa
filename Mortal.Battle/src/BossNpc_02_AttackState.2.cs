/*
 * Melee attack state: marks an action as running so FinishAction stays false, then, if a target
 * exists, turns toward it and starts the boss's first attack; with no target, only the flag is
 * set.
 */
using UnityEngine;
namespace Mortal.Battle
{
    public class BossNpc_02_AttackState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_02 _npc;
        private CharacterHealth _targetHealth;

        public BossNpc_02_AttackState(NpcCharacter character, BossNpc_02 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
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
