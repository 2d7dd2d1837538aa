/*
 * Conditions the boss's state machine polls. FinishAction reads the NpcCharacter's
 * ActionProcessing, which the attack and ultimate states set on entry. CheckAction1 and
 * CheckAction2 split the roll from ActionState at UseActionRate1. With rate 0.8, a roll of 0.8
 * takes action 1 and a roll of 0.81 takes the ultimate.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_02_StateTransition
    {
        private NpcCharacter _character;
        private readonly BossNpc_02 _npc;

        public BossNpc_02_StateTransition(NpcCharacter character, BossNpc_02 npc)
        {
            _character = character;
            _npc = npc;
        }

        public bool ReachTarget()
        {
            if (_character.CurrentTarget == null)
                return false;
            var currentTargetPosition = _character.CurrentTarget.position;
            var currentPosition = _character.transform.position;
            var targetDirection = Vector3.Normalize(currentTargetPosition - currentPosition);
            // Forward is left or right by the sign of x. The direction includes height, while the
            // range test ignores the up axis.
            var forwardDirection = targetDirection.x < 0 ? Vector3.left : Vector3.right;
            float targetAngle = targetDirection.GetAngle(forwardDirection);
            return currentTargetPosition.DistanceIgnoreUpAxis(currentPosition) <= _npc.AttackRadius
                   && targetAngle <= _npc.AttackRangeAngle;
        }

        public bool NotReachTarget() => !ReachTarget();

        public bool IsForwardBlock()
        {
            var currentPosition = _character.transform.position;
            var faceDirection = _character.CurrentTarget.position.DirectionIgnoreUpAxis(currentPosition);
            var raycastDistance = 0.5f;
            // Hits on the target itself do not count as blocking.
            var ignoreInvalidHit = new System.Func<RaycastHit, bool>(castHit => castHit.transform != _character.CurrentTarget);
            if (PhysicsUtils.AngleRaycastDetection(currentPosition, faceDirection, raycastDistance, 35f,
                    out RaycastHit _, ignoreInvalidHit))
            {
                // A detected block also resets the dodge timer before the dodge transition fires.
                _character.ResetCurrentDodgeTime();
                return true;
            }

            return false;
        }

        public bool FinishAction() => !_character.ActionProcessing;

        // 動作1
        public bool CheckAction1() => _npc.ActionRandomValue <= _npc.UseActionRate1;

        // 動作2
        public bool CheckAction2() => _npc.ActionRandomValue > _npc.UseActionRate1;

    }
}
