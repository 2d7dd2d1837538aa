/*
 * Uses the same nearest-candidate search as BigTangNpcSearchTarget. Candidates come from
 * TryFindAttackTargets on the cached Entity and are compared by distance from this transform; a
 * strict less-than keeps the first of equal distances. The winner's TargetedEntity is set to this
 * boss's Entity, and a failed or empty lookup returns null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Picks the nearest attackable entity by 3D distance.
    /// </summary>
    public class StoneBossSearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        public Entity Search()
        {
            if (!_entity.TryFindAttackTargets(out IEnumerable<Entity> attackTargets))
            {
                return null;
            }

            var minDistance = float.PositiveInfinity;
            var position = transform.position;
            Entity result = null;
            foreach (var target in attackTargets)
            {
                var distance = Vector3.Distance(target.transform.position, position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    result = target;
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
