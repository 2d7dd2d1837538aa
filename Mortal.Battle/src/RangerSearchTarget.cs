/*
 * Picks the nearest attack target for a ranged NPC, measuring distance differently depending on
 * the entity's type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class RangerSearchTarget : MonoBehaviour, ISearchTarget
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

            // Because minDist starts at checkDistance, any target at or beyond that distance is
            // dropped, and null is returned if no target is closer.
            float minDist = checkDistance;
            // NPC 位置
            Vector3 npcPos = transform.position;
            Entity result = null;

            foreach (Entity target in targets)
            {
                float dist = 0;
                if (_entity.CurrentType == EntityType.Neutral)
                {
                    dist = Vector3Extensions.DistanceIgnoreUpAxis(target.transform.position, transform.position);
                }
                else
                {
                    // Non-neutral entities compare only the z offset: with the NPC at z=2 and a
                    // target at z=5 that is ten units away on x, the distance is 3.
                    dist = Math.Abs(target.transform.position.z - npcPos.z);
                }
                // The strict less-than keeps the first of several equally distant targets.
                if (dist < minDist)
                {
                    minDist = dist;
                    result = target;
                }
            }

            return result;
        }
    }
}
