/*
 * Collects guard predicates that NPC state machines register as transition conditions: target
 * presence, flee chance, dodge timeout, action completion, melee reach and a blocked path. Several
 * read state set elsewhere, since FinishAction reads the ActionProcessing flag that action states
 * set on entry, and IsForwardBlock restarts the dodge timer that FinishDodge measures. ReachTarget
 * reads attack radius and angle from the object passed to SetMeleeCharacter, so that call must
 * come first.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class NpcStateTransition
    {
        private readonly NpcCharacter _character;
        /// <summary>
        /// Null until SetMeleeCharacter is called.
        /// </summary>
        private IMeleeCharacter _meleeCharacter;

        public NpcStateTransition(NpcCharacter character)
        {
            _character = character;
        }

        public void SetMeleeCharacter(IMeleeCharacter meleeCharacter)
        {
            _meleeCharacter = meleeCharacter;
        }

        public bool HasTarget()
        {
            // A target entity is required and it must still be targetable, so entities whose
            // CanTargeted was cleared on death or flight count as no target.
            return _character.CurrentTargetEntity != null && _character.CurrentTargetEntity.CanTargeted;
        }

        public bool HasNoTarget()
        {
            return !HasTarget();
        }

        public bool IsFlee()
        {
            var currentHealthPct = _character.Character.Health.CurrentHealthPct;
            // Positive health above the threshold never flees. Otherwise one roll against FleeRate
            // decides, so with threshold 0.3 and rate 0.5, health 0.2 flees on about half the
            // checks and health 0.5 never.
            if (currentHealthPct > 0 && currentHealthPct > _character.FleeHealthPct)
            {
                return false;
            }

            return Random.value < _character.FleeRate;
        }

        public bool FinishDodge()
        {
            var passTime = Time.time - _character.CurrentDodgeTime;
            // Strictly greater: with MaxDodgeTime 0.5 and the timer reset at t=10, a check at
            // exactly t=10.5 still reports the dodge as running.
            if (passTime > _character.MaxDodgeTime)
            {
                return true;
            }
            return false;
        }

        public bool FinishAction()
        {
            return !_character.ActionProcessing;
        }

        public bool ReachTarget()
        {
            // No target means not in reach, so NotReachTarget is true as well.
            if (_character.CurrentTarget == null)
            {
                return false;
            }

            var target = _character.CurrentTarget.position;
            var currentPosition = _character.transform.position;
            var direction = (target - currentPosition).normalized;
            // Facing is taken as pure left or right toward the target, so the angle measures how
            // far off the horizontal line the target lies, and a target straight left or right
            // gives angle 0.
            var facingDirection = direction.x < 0 ? Vector3.left : Vector3.right;

            var distance = target.DistanceIgnoreUpAxis(currentPosition);
            var angle = direction.GetAngle(facingDirection);
            // Both the radius and the angle limit must hold.
            var withinAttackRange = distance <= _meleeCharacter.AttackRadius && angle <= _meleeCharacter.AttackRangeAngle;

            return withinAttackRange;
        }

        public bool NotReachTarget()
        {
            return !ReachTarget();
        }

        public bool IsForwardBlock()
        {
            var origin = _character.transform.position;
            var direction = _character.CurrentTarget.position.DirectionIgnoreUpAxis(origin);
            // The ray starts 0.5 above the character's position, reaches 0.5 and sweeps a 35 cone.
            // Hits on the current target are filtered out.
            origin.y += 0.5f;
            var detectionLength = 0.5f;
            System.Func<RaycastHit, bool> forwardFilter = castHit => castHit.transform != _character.CurrentTarget;

            if (PhysicsUtils.AngleRaycastDetection(origin, direction, detectionLength, 35f, out var hit, forwardFilter))
            {
                // A block restarts the dodge clock, which FinishDodge then times against
                // MaxDodgeTime.
                _character.ResetCurrentDodgeTime();
                return true;
            }
            
            return false;
        }
    }
}
