/*
 * Walks a melee NPC to a standing spot beside its target. Entry caches the target and starts
 * running. Each update picks a point NearestDistance short of the target along x and steers there,
 * turning the heading forward on z when a cone raycast hits something other than the target. Debug
 * rays show the raw heading in blue and the final one in green.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
    public class MoveToTargetState : State
    {
        private readonly NpcCharacter _character;
        /// <summary>
        /// Cached on entry, so a target change made while in this state is not followed until the
        /// state is re-entered.
        /// </summary>
        private Transform _target;

        public MoveToTargetState(NpcCharacter character)
        {
            _character = character;
        }

        public override void OnEnter()
        {
            _target = _character.CurrentTarget;
            _character.Character.Animation.SetRunMultiplier(_character.Character.Movement.CurrentSpeed);
            _character.Character.Animation.SetRun(true);
            CanTransition = true;
        }

        public override void OnExit()
        {
            _character.Character.Animation.SetRun(false);
        }

        public override void OnUpdate()
        {
            if (_target == null)
            {
                return;
            }

            // Zero or negative speed means no movement this update.
            if (_character.Character.Movement.CurrentSpeed <= 0)
            {
                return;
            }

            var nearestDistance = _character.NearestDistance;
            var currentPosition = _character.transform.position;
            var targetPosition = _target.position;
            var direction = _target.position.DirectionIgnoreUpAxis(currentPosition);
            var distance = _target.position.DistanceIgnoreUpAxis(currentPosition);
            // A negative direction.x puts the goal NearestDistance past the target on +x,
            // otherwise before it. With target x 10 and NearestDistance 1.5, the goal is 11.5 or
            // 8.5.
            if (direction.x < 0)
            {
                targetPosition.x = targetPosition.x + nearestDistance;
            }
            else
            {
                targetPosition.x = targetPosition.x - nearestDistance;
            }
            
            Debug.DrawRay(currentPosition, direction * nearestDistance, Color.blue);

            // Heading recomputed toward the offset goal, not toward the target itself.
            direction = targetPosition.DirectionIgnoreUpAxis(currentPosition);
            // Hits on the target itself are ignored, so only other objects count as blocking.
            System.Func<RaycastHit, bool> findObject = castHit => castHit.transform != _target;
            if (PhysicsUtils.AngleRaycastDetection(currentPosition, direction, nearestDistance, 15f, out var hit, findObject))
            {
                // On a blocking hit only z is forced to 1 and x keeps its value, so (0.8,0,0.2)
                // becomes (0.8,0,1) and the move gains a forward sidestep.
                direction.z = 1;
            }

            Debug.DrawRay(currentPosition, direction * nearestDistance, Color.green);
            
            _character.Character.Movement.Move(direction);
            _character.Character.Animation.SetRun(true);
        }
    }
}
