/*
 * Picks an attack target for a hunter. It asks the entity for all candidate targets and returns
 * null if there are none. If any candidate has a `RangerNpc` component, it picks uniformly among
 * those; otherwise it picks uniformly among all candidates.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Mortal.Battle
{
    public class HunterSearchTarget : MonoBehaviour, ISearchTarget
    {
        private Entity _entity;

        private void Awake()
        {
            _entity = GetComponent<Entity>();
        }

        public Entity Search(float checkDistance = float.PositiveInfinity)
        {
            // 檢查所有目標
            if (!_entity.TryFindAttackTargets(out var targets))
                return null;

            // 檢查是否里面是否包含射手
            List<Entity> rangerList = new List<Entity>();

            foreach (var target in targets)
            {
                if (target.GetComponent<RangerNpc>())
                {
                    rangerList.Add(target);
                }
            }

            // 如果內容大於0,隨機挑選一位射手
            if (rangerList.Count > 0)
            {
                // Integer `Random.Range` excludes the maximum; with 3 rangers, the index is 0, 1
                // or 2.
                int index = Random.Range(0, rangerList.Count);

                var target = rangerList[index];

                return target;
            }

            // 隨機挑選一位目標
            var targetArray = targets.ToArray();

            var randomIndex = Random.Range(0, targetArray.Length);

            return targetArray[randomIndex];
        }
    }
}
