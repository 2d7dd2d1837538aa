/*
 * Jump state for BigTang: on entry it sets ActionProcessing and StartJump and moves the body onto
 * the Dodge layer. If a target exists, it fixes the target's current position as the landing point
 * and triggers the jump. Each update moves along that stored direction while StartJump holds and
 * the body is 0.1 units or more from the point. On exit it restores the layer and clears
 * StartJump.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BigTangNpcJumpState : State
    {
        private readonly NpcCharacter _character;
        private BigTangNpc _npc;
        private Vector3 _groundPosition;
        private Vector3 _direction;
        private int _originLayer;

        public BigTangNpcJumpState(NpcCharacter character, BigTangNpc npc)
        {
            _character = character;
            _npc = npc;
        }


        public override void OnEnter()
        {
            CanTransition = false;
            _npc.ActionProcessing = true;
            _npc.StartJump = true;
            // Saved so OnExit can put back whatever layer the body had on entry.
            _originLayer = _character.gameObject.layer;
            _character.gameObject.layer = LayersConfig.Dodge;
            // 傷害在BigTangNpc_AnimationEvent
            if (_character.CurrentTarget != null)
            {
                _character.TowardTarget();
                _groundPosition = _character.CurrentTarget.position;
                _direction = Vector3.Normalize(_groundPosition - _npc.transform.position);
                _npc.Jump();
            }
        }

        public override void OnUpdate()
        {
            if (_npc.StartJump && Vector3.Distance(_npc.transform.position, _groundPosition) >= .1f)
            {
                // 前進
                _character.Character.Movement.Move(_direction, true);
            }
        }

        public override void OnExit()
        {
            _character.gameObject.layer = _originLayer;
            _npc.StartJump = false;
        }
    }
}
