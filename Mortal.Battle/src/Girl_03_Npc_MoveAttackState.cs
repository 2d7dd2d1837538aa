/*
 * Performs a lunging attack for Girl_03_Npc. `OnEnter` disables character collision, raises speed
 * by `MoveAttackSpeed`, fixes a ground-plane direction toward the current target and triggers
 * Attack1. `OnUpdate` moves along that direction only while the npc reports `IsAttackMoving`.
 * `OnExit` undoes speed, collision and the flag.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Girl_03_Npc_MoveAttackState : State
    {
        private readonly NpcCharacter _character;
        private readonly Girl_03_Npc _npc;
        private Vector3 _direction;
        private bool _hasTarget;

        public Girl_03_Npc_MoveAttackState(NpcCharacter character, Girl_03_Npc npc)
        {
            _character   = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition           = false;
            _character.ActionProcessing     = true;
            _npc.IsAttackMoving  = false;
            _npc.IgnoreCharacterCollision();

            _character.Character.Movement.SpeedMultiplier.SetIncrement(_npc.MoveAttackSpeed);

            // The target is sampled once: the direction does not follow a moving target, and with
            // no target on enter the state never moves.
            _hasTarget = _character.CurrentTarget != null;
            if (_hasTarget)
            {
                _direction = Vector3Extensions.DirectionIgnoreUpAxis(_character.CurrentTarget.position,
                    _character.transform.position);
                _character.TowardTarget();
            }

            _npc.Attack1();
        }

        public override void OnUpdate()
        {
            if (!_hasTarget || !_npc.IsAttackMoving)
                return;

            _character.Character.Movement.Move(_direction, true);
        }

        public override void OnExit()
        {
            _character.Character.Movement.SpeedMultiplier.ResetIncrement();
            _npc.RestoreCharacterCollision();
            _npc.IsAttackMoving = false;
        }
    }
}
