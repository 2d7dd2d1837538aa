/*
 * Holds the boss's own transition predicates: whether the target is inside the first attack's
 * reach, whether the path ahead is blocked, and whether the current action has ended.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_05_StateTransition
    {
        private NpcCharacter _character;
        private readonly BossNpc_05 _npc;

        public BossNpc_05_StateTransition(NpcCharacter character, BossNpc_05 npc)
        {
            _character = character;
            _npc    = npc;
        }

        /// <summary>
        /// Uses the same test as the first attack's hit check: the horizontal distance must be
        /// within AttackRadius, and the angle between the direction and world left or right within
        /// AttackRangeAngle. For example, with radius 1 and angle 15, a target 0.8 away along x
        /// passes, while one mostly in front or behind along z fails on angle.
        /// </summary>
        public bool ReachTarget()
        {
            if (_character.CurrentTarget == null)
            {
                return false;
            }

            Vector3 tempTargetPosition = _character.CurrentTarget.position;
            Vector3 tempPosition       = _character.transform.position;
            Vector3 tempDirection =
                Vector3.Normalize(tempTargetPosition - tempPosition);
            Vector3 rightDirection = tempDirection.x < 0 ? Vector3.left : Vector3.right;
            float   angle         = Vector3Extensions.GetAngle(tempDirection, rightDirection);
            return Vector3Extensions.DistanceIgnoreUpAxis(tempTargetPosition, tempPosition) <= _npc.AttackRadius &&
                   angle <= _npc.AttackRangeAngle;
        }

        public bool NotReachTarget() { return !ReachTarget(); }

        /// <summary>
        /// Casts 0.5 ahead toward the target, passing 35 as the angle argument and ignoring hits on
        /// the target itself. On a hit it resets the dodge timer before reporting the block; it
        /// expects a current target.
        /// </summary>
        public bool IsForwardBlock()
        {
            Vector3 position = _character.transform.position;
            Vector3 direction =
                Vector3Extensions.DirectionIgnoreUpAxis(_character.CurrentTarget.position, position);

            float distance = 0.5f;

            System.Func<RaycastHit, bool> filter = castHit => { return castHit.transform != _character.CurrentTarget; };

            if (PhysicsUtils.AngleRaycastDetection(position, direction, distance, 35, out RaycastHit hit, filter))
            {
                _character.ResetCurrentDodgeTime();
                return true;
            }

            return false;
        }

        /// <summary>
        /// 行為選擇
        /// </summary>
        /// <returns></returns>
        public bool FinishAction() { return !_character.ActionProcessing; }
    }
}
