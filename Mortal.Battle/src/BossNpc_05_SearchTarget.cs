/*
 * Picks the nearest attack target of the attached Entity and records that Entity on the chosen
 * target. Awake caches the Entity, which Search then uses both to fetch candidates and to mark the
 * winner.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_05_SearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake() { _entity = GetComponent<Entity>(); }

        /// <summary>
        /// Returns the entity strictly closer than checkDistance, nearest first, or null. Only the
        /// returned entity gets TargetedEntity set.
        /// </summary>
        public Entity Search(float checkDistance = float.PositiveInfinity)
        {
            if (!_entity.TryFindAttackTargets(out IEnumerable<Entity> targets))
            {
                return null;
            }

            // The limit shrinks to each closer hit, so ties keep the earlier entity: with a limit
            // of 5 and distances 3, 2, 2, the second is chosen.
            float checking = checkDistance;
            
            Vector3 position = transform.position;
            Entity  result   = null;
            foreach (Entity target in targets)
            {
                float distance = Vector3.Distance(target.transform.position, position);
                if (distance < checking)
                {
                    checking              = distance;
                    result                = target;
                }
            }

            if (result != null)
            {
                result.TargetedEntity = _entity;
            }

            return result;
        }
    }
}
