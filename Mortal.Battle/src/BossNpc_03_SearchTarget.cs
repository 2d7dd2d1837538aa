/*
 * Picks the nearest attackable entity for this boss and records on that entity that this boss is
 * targeting it.
 */
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 略過偵測
    /// </summary>
    public class BossNpc_03_SearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        /// <summary>
        /// 尋找目標
        /// </summary>
        public Entity Search(float checkDistance = float.PositiveInfinity)
        {
            // Returns null when the Entity reports no attack targets.
            if (_entity.TryFindAttackTargets(out var targetSet) == false)
            {
                return null;
            }

            // The search starts at checkDistance, so only candidates strictly closer qualify. For
            // example, with candidates at 3 and 5 and checkDistance 4 the one at 3 wins, and with
            // checkDistance 2 the result is null. On a tie the first candidate seen is kept.
            // Distances are full 3D.
            float currentDistance = checkDistance;
            Vector3 tempPos = transform.position;
            Entity target = null;

            foreach (var temp in targetSet)
            {
                float distance = Vector3.Distance(temp.transform.position, tempPos);
                if (distance < currentDistance)
                {
                    currentDistance = distance;
                    target = temp;
                }
            }

            if (target != null)
            {
                // Tells the chosen entity which entity is targeting it.
                target.TargetedEntity = _entity;
            }

            return target;
        }

    }
}
