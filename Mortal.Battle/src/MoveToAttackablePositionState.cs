/*
 * Moves a ranged NPC onto its target's z while strafing sideways. Entry caches the target, starts
 * running and picks a random side. Each update aims at a point level with the target's z and 1 to
 * 1.2 units to that side of the NPC, closing the z gap while drifting. Exit stops the run
 * animation.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class MoveToAttackablePositionState : State
    {
        private readonly NpcCharacter _character;
        private int move_dir;
        private Transform _target;
        /// <summary>
        /// Seeded from a fresh GUID's hash, so each instance starts its own random sequence.
        /// </summary>
        private readonly System.Random rnd = new System.Random(System.Guid.NewGuid().GetHashCode());

        public MoveToAttackablePositionState(NpcCharacter character)
        {
            _character = character;
        }

        public override void OnEnter()
        {
            _target = _character.CurrentTarget;
            _character.Character.Animation.SetRunMultiplier(_character.Character.Movement.CurrentSpeed);
            _character.Character.Animation.SetRun(true);
            // Next(0, 2) yields 0 or 1, giving +1 or -1 with even odds, and the side holds for the
            // whole stay.
            move_dir = rnd.Next(0, 2) == 0 ? 1 : -1;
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
            
            // Speed zero or below skips moving entirely, leaving the run animation as set on
            // entry.
            if (_character.Character.Movement.CurrentSpeed <= 0)
            {
                return;
            }

            var currentPosition = _character.transform.position;
            var targetPosition = _target.position;
            var direction = targetPosition.DirectionIgnoreUpAxis(currentPosition);
            var originPosition = _character.transform.position;
            originPosition.z = targetPosition.z;

            // Jitter per update: Next(0,2) is 0 or 1 and Next(1,3) is 1 or 2, so it adds 0, 0.1 or
            // 0.2 times move_dir. For move_dir -1 with rolls 1 and 2 that is -0.2, and the next
            // line adds -1, for an x offset of -1.2.
            originPosition.x += move_dir * rnd.Next(0, 2) * rnd.Next(1, 3) * 0.1f;
            originPosition.x += move_dir;
            direction = originPosition.DirectionIgnoreUpAxis(currentPosition);
            
            _character.Character.Movement.Move(direction);
            _character.Character.Animation.SetRun(true);
        }
    }
}
