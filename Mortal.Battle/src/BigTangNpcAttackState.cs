/*
 * Kick state for BigTang: it blocks transitions and sets the BigTang's ActionProcessing, then
 * turns toward the current target and starts Attack1. With no target it returns after setting the
 * flag, without attacking.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BigTangNpcAttackState : State
    {
        private readonly NpcCharacter _character;
        private BigTangNpc _npc;

        public BigTangNpcAttackState(NpcCharacter character, BigTangNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = false;
            _npc.ActionProcessing = true;
            if (_character.CurrentTarget == null)
                return;
            // 傷害在BigTangNpc_AnimationEvent
            _character.TowardTarget();
            _npc.Attack1();
        }
    }
}
