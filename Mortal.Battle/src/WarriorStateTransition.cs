/*
 * Guard predicates for the warrior's charge. One casts a ray cone along the assault direction and,
 * on finding an attackable entity, makes it the current target. The other times out against the
 * assault start time stamped by the assault state.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorStateTransition
    {
        private NpcCharacter _character;
        private readonly WarriorNpc _warrior;

        public WarriorStateTransition(NpcCharacter character, WarriorNpc warrior)
        {
            _character = character;
            _warrior = warrior;
        }

        public bool DetectEnemy()
        {
            var detectionLength = 25f;
            var angle = 5f;
            // Only hits that carry an Entity which the warrior's own entity accepts as attackable
            // count.
            System.Func<RaycastHit, bool> hasAttackableEntity = castHit => {
                var entity = castHit.collider.GetComponent<Entity>();
                return entity != null && _character.Character.Entity.CheckAttackableEntity(entity);
            };

            if (PhysicsUtils.AngleRaycastDetection(_character.transform.position, _warrior.AssaultDirection, angle, detectionLength, out var hit, hasAttackableEntity))
            {
                var entity = hit.collider.GetComponent<Entity>();
                // Side effect: the found entity becomes the current target before the machine
                // moves to approaching.
                _character.CurrentTargetEntity = entity;
                return true;
            }
            return false;
        }

        public bool ReachAssaultPoint()
        {
            // Strictly later than AssaultTime: started at t=3 with AssaultTime 4, checks after t=7
            // pass and a check at exactly t=7 does not.
            return Time.time - _warrior.CurrentAssaultTime > _warrior.AssaultTime;
        }
    }
}
