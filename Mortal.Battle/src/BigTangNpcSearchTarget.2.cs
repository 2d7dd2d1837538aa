/*
 * Picks the nearest entity returned by the cached Entity's TryFindAttackTargets, measured in
 * straight-line distance from this transform, and marks that entity's TargetedEntity with this
 * NPC's Entity. Awake has to run first so that _entity is set. A failed lookup or an empty
 * candidate list returns null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 大唐Npc搜尋目標
    /// </summary>
    public class BigTangNpcSearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        /// <summary>
        /// 搜尋
        /// </summary>
        /// <returns>搜尋實體</returns>
        public Entity Search()
        {
            if (!_entity.TryFindAttackTargets(out IEnumerable<Entity> entities))
            {
                return null;
            }

            float closestDistance = float.PositiveInfinity;
            Vector3 position = transform.position;
            Entity closestEntity = null;
            foreach (Entity entity in entities)
            {
                float distance = Vector3.Distance(entity.transform.position, position);
                // Strictly less, so among equal distances the first keeps the target.
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestEntity = entity;
                }
            }

            if (closestEntity != null)
            {
                // The chosen target records this NPC as the one targeting it; when nothing was
                // found, no entity is marked.
                closestEntity.TargetedEntity = _entity;
            }

            return closestEntity;
        }
    }
}
