/*
 * Picks the boss's target: the nearest entity from TryFindAttackTargets strictly closer than
 * checkDistance, marked as targeted by this entity. For targets at 2 and 6, checkDistance 4 yields
 * the one at 2, while checkDistance 1 yields null. It also returns null when the lookup fails, and
 * on equal distances the first one found wins.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_02_SearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        public Entity Search(float checkDistance = Mathf.Infinity)
        {
            if (!_entity.TryFindAttackTargets(out var targets))
                return null;

            var closestDistance = checkDistance;
            var closestPosition = transform.position;
            Entity closestTarget = null;
            foreach (var target in targets)
            {
                var distance = Vector3.Distance(target.transform.position, closestPosition);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestTarget = target;
                }
            }

            if (closestTarget != null)
                closestTarget.TargetedEntity = _entity;

            return closestTarget;
        }
    }
}
