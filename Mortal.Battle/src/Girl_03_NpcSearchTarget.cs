/*
 * Finds the nearest entity this NPC may attack, according to Entity.TryFindAttackTargets, within a
 * distance limit. It records itself as that entity's TargetedEntity.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class Girl_03_NpcSearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        /// <summary>
        /// The default infinite limit accepts any distance; with a finite limit, only targets
        /// strictly closer than it qualify.
        /// </summary>
        public Entity Search(float checkDistance = float.PositiveInfinity)
        {
            if (!_entity.TryFindAttackTargets(out var entities))
            {
                return null;
            }

            float distance = checkDistance;
            Vector3 characterPos = transform.position;
            Entity target = null;

            foreach (Entity entity in entities)
            {
                float newDistance = Vector3.Distance(entity.transform.position, characterPos);
                // The strict comparison keeps the first-found entity when two are equally far.
                if (newDistance < distance)
                {
                    // Only the final nearest candidate is marked as targeted by this entity,
                    // after the loop runs.
                    distance = newDistance;
                    target = entity;
                }
            }

            if (target != null)
            {
                target.TargetedEntity = _entity;
            }

            return target;
        }
    }
}
