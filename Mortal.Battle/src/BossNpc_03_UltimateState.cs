/*
 * Starts the fan strike. On entry it marks the NPC busy, faces the target and calls Attack2, which
 * triggers the animation and the flash color. The hit itself comes later from the animation event.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Boss NPC_03 超必殺技狀態
    /// </summary>
    public class BossNpc_03_UltimateState : State
    {
        private readonly NpcCharacter _character;

        private BossNpc_03 _npc;

        private CharacterHealth _targetHealth;

        private int _originLayer;

        public BossNpc_03_UltimateState(NpcCharacter character, BossNpc_03 npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            // Raised even without a target, in the same way as the attack state.
            _character.ActionProcessing = true;

            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();

                _character.TowardTarget();

                _npc.Attack2();
            }
            
        }

    }
}
