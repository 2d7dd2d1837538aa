using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public class BossNpc_05_SearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake() { _entity = GetComponent<Entity>(); }

        /// <summary>
        /// Returns the entity strictly closer than checkDistance, nearest first, or null. Every
        /// entity that is the nearest so far gets TargetedEntity set, not only the final one.
        /// </summary>
        public Entity Search(float checkDistance = float.PositiveInfinity)
        {
            if (!_entity.TryFindAttackTargets(out IEnumerable<Entity> targets))
            {
                return null;
            }

            float checking = checkDistance;
            
            Vector3 position = transform.position;
            Entity  result   = null;
            foreach (Entity target in targets)
            {
                float distance = Vector3.Distance(target.transform.position, position);
                if (distance < checking)
                {
                    target.TargetedEntity = _entity;
                    checking              = distance;
                    result                = target;
                }
            }

            return result;
        }
    }
}
