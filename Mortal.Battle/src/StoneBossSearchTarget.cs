/*
 * Picks the attackable entity nearest to the boss that is strictly closer than checkDistance. It
 * marks only the returned target as targeted by this boss.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class StoneBossSearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        public Entity Search(float checkDistance = Mathf.Infinity)
        {
            // Returns null when the entity reports no attack targets.
            if (!_entity.TryFindAttackTargets(out IEnumerable<Entity> targets)) return null;

            // Starting from checkDistance means a target at or beyond that distance is never
            // picked. On equal distances the first one seen is kept.
            float currentDistance = checkDistance;
            Vector3 currentPosition = transform.position;
            Entity searchedTarget = null;
            foreach (var target in targets)
            {
                float distance = Vector3.Distance(target.transform.position, currentPosition);
                if (distance < currentDistance)
                {
                    currentDistance = distance;
                    searchedTarget = target;
                }
            }
            // Set only on the target that is returned.
            if (searchedTarget != null) searchedTarget.TargetedEntity = _entity;
            return searchedTarget;
        }
    }
}
