/*
 * Finds the attack target nearest to this entity and records this entity as the one targeting it.
 */
using Cinemachine.Utility;
using UnityEngine;

namespace Mortal.Battle
{
    public class WarriorNpcSearchTarget_03 : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        //搜尋最近的目標
        public Entity Search()
        {
            // When the entity yields no target list, the search stops and returns null.
            if(!_entity.TryFindAttackTargets(out var attackTargets))
            {
                return null;
            }

            var min = float.PositiveInfinity;
            var position = transform.position;
            Entity attackTarget = null;

            // Distance is measured in full 3D: with distances 3, 1 and 2, the second entity is
            // chosen.
            foreach(var entity in attackTargets)
            { 
                // 最近的目標
                var distance = Vector3.Distance(entity.transform.position, position);
                // Strict less-than keeps the earlier entity on a tie.
                if(distance < min)
                {
                    min = distance;
                    attackTarget = entity;
                }
            }

            // An empty target list leaves attackTarget null, so no entity is marked.
            if(attackTarget != null)
            {
                attackTarget.TargetedEntity = _entity;
            }

            return attackTarget;
        }
    }
}
