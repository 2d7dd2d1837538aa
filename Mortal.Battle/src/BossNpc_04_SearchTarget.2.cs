/*
 * Picks the nearest attackable entity as the boss's target and marks that entity as targeted by
 * this boss.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 搜尋目標 - BossNpc_4
    /// </summary>
    public class BossNpc_04_SearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;
        
        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        /// <summary>
        /// 搜尋範圍內的角色
        /// </summary>
        [CanBeNull]
        public Entity Search()
        {
            // Returns null when the entity finds no attack targets.
            if (!_entity.TryFindAttackTargets(out var targets)) return null;
            
            // A linear scan for the smallest 3D distance. The strict less-than keeps the first of
            // equal candidates, so distances 3, 2, 2 pick the second entry. An empty collection
            // leaves the target null.
            var minDistance = float.PositiveInfinity;
            var point = transform.position;
            Entity target = null;
            foreach (var player in targets)
            {
                var distance = Vector3.Distance(player.transform.position, point);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    target = player;
                }
            }

            if (target != null) target.TargetedEntity = _entity;

            return target;
        }
    }
}
