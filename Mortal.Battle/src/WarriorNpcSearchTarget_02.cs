/*
 * Selects the nearest attack target that the sibling Entity component supplies, using full 3D
 * distance so height differences count. It also records this entity on the chosen target. The
 * Entity is looked up in Awake, so calls to Search must come after that.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// Returns the nearest attack target, or null when the entity finds none.
    /// </summary>
    public class WarriorNpcSearchTarget_02 : MonoBehaviour, ISearchTarget
    {
        #region property
        #endregion

        #region field
        private Entity _entity;
        #endregion

        #region unity event method
        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        #endregion

        #region public method

        public Entity Search(float checkDistance = float.PositiveInfinity)
        {   
            // When the lookup fails, no distance is measured and no entity's TargetedEntity is
            // changed.
            if (!_entity.TryFindAttackTargets(out IEnumerable<Entity> targets))
            {
                return null;
            }
 
            // Starts at infinity so the first candidate always wins the comparison.
            float maxDistance = float.PositiveInfinity;
            Vector3 position = transform.position;
            Entity target = null;

            foreach (Entity item in targets)
            {
                float distance = Vector3.Distance(item.transform.position, position);
                // Ties do not replace the current pick, so among targets at equal distance the one
                // enumerated first is returned.
                if (distance < maxDistance)
                {
                    maxDistance = distance;
                    target = item;
                }
            }
            // Only the winning target is marked; other candidates keep whatever TargetedEntity
            // they had before.
            if (target != null)
            {
                target.TargetedEntity = _entity;
            }
            return target;
        }
        #endregion

        #region override method
        #endregion

        #region private method
        #endregion
    }
}
