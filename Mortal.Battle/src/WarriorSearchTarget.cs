/*
 * Picks a melee target: the closest one by straight-line distance among targets no other entity
 * has claimed, or among any targets when this entity is Neutral. It then claims the chosen target
 * by setting its TargetedEntity.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorSearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        /// <summary>
        /// 尋找最近的目標
        /// </summary>
        /// <returns></returns>
        public Entity Search(float checkDistance = float.PositiveInfinity)
        {
            if (!_entity.TryFindAttackTargets(out IEnumerable<Entity> targets))
            {
                return null;
            }

            // Targets at or beyond checkDistance cannot win the distance pass.
            float minDist = checkDistance;
            // NPC 位置
            Vector3 npcPos = transform.position;
            Entity result = null;

            foreach (Entity target in targets)
            {
                // Uses full 3D distance, unlike the ranged search.
                float dist = Vector3.Distance(target.transform.position, npcPos);
                if (dist < minDist)
                {
                    // Only unclaimed targets qualify unless this entity is Neutral; the
                    // closest qualifying target is marked as targeted by this entity.
                    if(target.TargetedEntity == null || _entity.CurrentType == EntityType.Neutral)
                    {
                        minDist = dist;
                        result = target;
                    }
                }
            }

            if (result != null)
            {
                result.TargetedEntity = _entity;
            }

            if(result == null)
            {
                // When no target qualifies, a random target from the whole set is returned
                // regardless of distance or claims, and it is not marked as claimed.
                Entity[] entities = targets.ToArray();
                result = entities[Random.Range(0, entities.Length)];              
            }

            return result;
        }
    }
}
