/*
 * Ultimate state for the boss: it blocks transitions and sets ActionProcessing. When a target
 * exists, it turns toward it and calls Fishing, which needs that target to aim the pull. The pull
 * and the finishing strike then follow through animation events, and the machine leaves once
 * FinishAction holds.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_02_UltimateState : State
    {
        private readonly NpcCharacter _character;
        private BossNpc_02 _npc;
        private CharacterHealth _targetHealth;
        private int _originLayer;

        public BossNpc_02_UltimateState(NpcCharacter character, BossNpc_02 npc)
        {
            _character = character;
            _npc = npc;
        }


        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;
            if (_character.CurrentTarget != null)
            {
                _targetHealth = _character.CurrentTarget.GetComponent<CharacterHealth>();
                // 傷害在BossNpc_02_AnimationEvent
                _character.TowardTarget();
                _npc.Fishing();
            }
        }

        public override void OnExit()
        {
        }
    }
}
