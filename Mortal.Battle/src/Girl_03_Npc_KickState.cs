/*
 * Performs a horizontal kick dash for Girl_03_Npc. `OnEnter` disables character collision, raises
 * speed by `KickSpeed`, picks left or right from the target's x (right if there is no target),
 * faces the target and triggers the kick animation. Once `IsAttackMoving` is set, each frame moves
 * in that fixed direction and passes `_hitEntities` to `KickHit`. It stops after `KickDistance` on
 * the ground plane or when the flag drops after take-off. `OnExit` undoes speed, collision, flag
 * and hit set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class Girl_03_Npc_KickState : State
    {
        private readonly NpcCharacter _character;
        private readonly Girl_03_Npc _npc;
        private Vector3 _direction;
        private Vector3 _startPosition;
        private bool _isFlying;
        private bool _finished;
        /// <summary>本次蹬跳已成功命中的敵人（每人每跳只命中一次）。</summary>
        private readonly HashSet<Entity> _hitEntities = new HashSet<Entity>();

        public Girl_03_Npc_KickState(NpcCharacter character, Girl_03_Npc npc)
        {
            _character = character;
            _npc = npc;
        }

        public override void OnEnter()
        {
            CanTransition = false;
            _character.ActionProcessing = true;
            _npc.IsAttackMoving = false;
            _isFlying = false;
            _finished = false;
            // Cleared on enter as well as on exit, so a new kick never starts with the previous
            // kick's hits.
            _hitEntities.Clear();
            _npc.IgnoreCharacterCollision();

            var movement = _character.Character.Movement;
            movement.SpeedMultiplier.SetIncrement(_npc.KickSpeed);

            _direction = Vector3.right;
            if (_character.CurrentTarget != null)
            {
                var dx = _character.CurrentTarget.position.x - _character.transform.position.x;
                // Only the sign of dx matters; a target directly level in x yields right.
                _direction = dx < 0 ? Vector3.left : Vector3.right;
                _character.TowardTarget();
            }

            _npc.Kick();
        }

        public override void OnUpdate()
        {
            if (_finished)
                return;

            if (!_npc.IsAttackMoving)
            {
                // 動畫已播完：若已騰空，即視為落地完成並結束。
                if (_isFlying)
                    _finished = true;
                return;
            }

            if (!_isFlying)
            {
                _isFlying = true;
                _startPosition = _character.transform.position;
            }

            // Measured from the take-off position and ignoring height; with `KickDistance` 3, the
            // dash ends on the first frame at least 3 units away.
            var pathDistance = Vector3Extensions.DistanceIgnoreUpAxis(_character.transform.position, _startPosition);
            if (pathDistance >= _npc.KickDistance)
            {
                _finished = true;
                return;
            }

            _character.Character.Movement.Move(_direction, true);
            _npc.KickHit(_hitEntities);
        }

        public override void OnExit()
        {
            // Undoes the `SetIncrement` from `OnEnter` so the kick speed does not carry into later
            // states.
            _character.Character.Movement.SpeedMultiplier.ResetIncrement();
            _npc.RestoreCharacterCollision();
            _npc.IsAttackMoving = false;
            _hitEntities.Clear();
        }
    }
}
