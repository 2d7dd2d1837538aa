/*
 * Predicates BigTang's state machine polls when choosing transitions. FinishAction reads the
 * BigTang's own ActionProcessing flag, which the kick and jump states set on entry. CheckKick and
 * CheckJump compare the roll from ActionState with UseActionRate1 in opposite directions, so only
 * one of them can pass for a given roll. IsForwardBlock also resets the dodge timer when it
 * reports a block.
 */
namespace Mortal.Battle
{
    using UnityEngine;

    public class BigTangNpcStateTransition
    {
        private NpcCharacter _character;
        private readonly BigTangNpc _npc;

        public BigTangNpcStateTransition(NpcCharacter character, BigTangNpc npc)
        {
            _character = character;
            _npc = npc;
        }

        public bool FinishAction() => !_npc.ActionProcessing;

        public bool IsForwardBlock()
        {
            var currentPosition = _character.transform.position;
            var faceDirection = _character.CurrentTarget.position.DirectionIgnoreUpAxis(currentPosition);
            var raycastDistance = 0.5f;
            // Hits on the target itself are filtered out, so only something else in the way counts
            // as a block.
            var ignoreInvalidHit = new System.Func<RaycastHit, bool>(castHit => castHit.transform != _character.CurrentTarget);
            if (PhysicsUtils.AngleRaycastDetection(currentPosition, faceDirection, raycastDistance, 35f,
                    out RaycastHit _, ignoreInvalidHit))
            {
                // Resetting here means the dodge starts with a fresh timer on the same poll that
                // triggers it.
                _character.ResetCurrentDodgeTime();
                return true;
            }

            return false;
        }

        public bool CheckKick()
        {
            if (ReachTarget() && _npc.ActionRandomValue <= _npc.UseActionRate1)
                return true;
            return false;
        }

        public bool CheckJump()
        {
            // The jump checks only straight-line distance, not facing. Example: rate 0.8, roll
            // 0.9, target 4 units away and MaxJumpDistance 5 gives true.
            if (_character.CurrentTarget != null &&
                Vector3.Distance(_npc.transform.position, _character.CurrentTarget.position) <= _npc.MaxJumpDistance &&
                _npc.ActionRandomValue > _npc.UseActionRate1)
                return true;
            return false;
        }

        public bool ReachTarget()
        {
            if (_character.CurrentTarget == null)
                return false;
            var currentTargetPosition = _character.CurrentTarget.position;
            var currentPosition = _character.transform.position;
            var targetDirection = Vector3.Normalize(currentTargetPosition - currentPosition);
            // Forward is left or right by the sign of x, so the angle is measured from the
            // horizontal axis on the target's side. The direction includes height, but the range
            // test ignores the up axis.
            var forwardDirection = targetDirection.x < 0 ? Vector3.left : Vector3.right;
            float targetAngle = targetDirection.GetAngle(forwardDirection);
            return currentTargetPosition.DistanceIgnoreUpAxis(currentPosition) <= _npc.AttackRadius
                   && targetAngle <= _npc.AttackRangeAngle;
        }

        public bool NotReachTarget() => !ReachTarget();
    }
}
