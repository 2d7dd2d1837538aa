/*
 * Conditions for the stone boss's state machine. They combine reach geometry with the random rolls
 * and rates stored on StoneBossNpc.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossStateTransition
    {
        private NpcCharacter _character;
        private readonly StoneBossNpc _npc;

        public StoneBossStateTransition(NpcCharacter character, StoneBossNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public bool ReachTarget()
        {
            if (_character.CurrentTarget == null)
                return false;

            var targetPosition = _character.CurrentTarget.position;
            var selfPotision = _character.transform.position;
            var direction = Vector3.Normalize(targetPosition - selfPotision);
            // Facing is taken as pure left or right, so the angle measures how far the target lies
            // off that horizontal axis.
            var faceDirection = direction.x < 0 ? Vector3.left : Vector3.right;
            var angle = Vector3Extensions.GetAngle(direction, faceDirection);
            var distance = targetPosition.DistanceIgnoreUpAxis(selfPotision);

            // Range uses DistanceIgnoreUpAxis, while the angle uses the full 3D direction. For
            // example, with radius 1 and angle 15, a target 0.8 away nearly level in front counts
            // as reached.
            return distance <= _npc.AttackRadius && angle <= _npc.AttackRangeAngle;
        }

        public bool NotReachTarget() => !ReachTarget();

        public bool IsForwardBlock()
        {
            var position = _character.transform.position;

            var direction = _character.CurrentTarget.position.DirectionIgnoreUpAxis(position);
            var angle = 0.5f;
            // The predicate returns true for every hit except the current target.
            System.Func<RaycastHit, bool> ignoreFunction = castHit =>
            {
                return castHit.transform != _character.CurrentTarget;
            };
            if (PhysicsUtils.AngleRaycastDetection(position, direction, angle, 35f, out RaycastHit hitInfo, ignoreFunction))
            {
                // When the path is reported blocked, the dodge timer is reset before the move-to
                // state switches to dodge.
                _character.ResetCurrentDodgeTime();
                return true;
            }
            return false;
        }

        public bool FinishAction() => !_character.ActionProcessing;

        public bool CheckAttack() => ReachTarget() && _npc.AttackRandomValue <= _npc.UseAttackRate;

        public bool CheckAssault() => ReachTarget() && _npc.AttackRandomValue > _npc.UseAttackRate;

        /// <summary>
        /// The comparison is inclusive: a roll equal to the rate, such as 0.8 against 0.8, takes
        /// the first action.
        /// </summary>
        public bool CheckAction1() => _npc.ActionRandomValue <= _npc.UseActionRate1;

        public bool CheckAction2() => _npc.ActionRandomValue > _npc.UseActionRate1;
    }
}
