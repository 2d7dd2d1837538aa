/*
 * Holds one combat event: actions that Init runs with no condition, and condition-action assets
 * whose three phase methods are relayed in list order. The condition checks live inside those
 * assets, so each one decides on its own whether its phase runs.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary> 關卡事件設定 </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/設定", fileName = "CombatEvent")]
    public class CombatEventData : ScriptableObject
    {
        [SerializeField] [Label("初始動作")] private System.Collections.Generic.List<CombatEventAction> _initAction = new System.Collections.Generic.List<CombatEventAction>();

        [SerializeField] [Label("條件動作")] private System.Collections.Generic.List<CombatEventConditionAction> _conditionAction =
            new System.Collections.Generic.List<CombatEventConditionAction>();

        /// <summary>
        /// Runs every init action in order, with no condition check.
        /// </summary>
        public IEnumerator Init(CombatManager combatManager)
        {
            foreach (var eventAction in _initAction)
            {
                yield return eventAction.Action(combatManager);
            }
        }

        public IEnumerator ExecuteBeforeAction(CombatManager combatManager)
        {
            foreach (var conditionAction in _conditionAction)
            {
                // Each nested enumerator is yielded whole, not stepped here, so stepping it falls
                // to whatever drives this one.
                yield return conditionAction.ExecuteBeforeAction(combatManager);
            }

            yield break;
        }

        public IEnumerator ExecuteAfterAction(CombatManager combatManager)
        {
            foreach (var conditionAction in _conditionAction)
            {
                yield return conditionAction.ExecuteAfterAction(combatManager);
            }
        }

        public IEnumerator ExecuteAfterResult(CombatManager combatManager)
        {
            foreach (var conditionAction in _conditionAction)
            {
                yield return conditionAction.ExecuteAfterResult(combatManager);
            }
        }
    }
}
