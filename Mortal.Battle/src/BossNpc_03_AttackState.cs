/*
 * Starts the melee attack. On entry it marks the NPC busy, turns toward the current target and
 * calls Attack1. FinishAction keeps the machine in this state until ActionProcessing is false
 * again.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Boss NPC_03 攻擊狀態
    /// </summary>
    public class BossNpc_03_AttackState : State
    {
        private readonly NpcCharacter _character;

        private BossNpc_03 _npc;

        private CharacterHealth _targetHealth;

        public BossNpc_03_AttackState(NpcCharacter character, BossNpc_03 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            // Set before the target check, so the flag is raised even when there is no target.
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
