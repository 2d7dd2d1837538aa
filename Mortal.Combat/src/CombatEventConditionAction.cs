/*
 * Gates three lists of combat event actions behind one set of conditions combined by a single
 * logic operator. Each Execute method calls Check again at the moment it runs. Only when the check
 * passes does it yield, in list order, what each action's Action returns. Because the check
 * repeats on each call, one phase can run while another is skipped if the battle state changes in
 * between.
 */
using System.Collections;
using System.Linq;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary> 關卡的事件條件行動描述 </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/條件動作", fileName = "ConditionAction")]
    public class CombatEventConditionAction : ScriptableObject
    {
        [SerializeField] [Label("條件")] [ReorderableList]
        private System.Collections.Generic.List<CombatEventCondition> _conditions = new System.Collections.Generic.List<CombatEventCondition>();

        /// <summary>
        /// _logic is passed to GameStatUtils.LogicOp, which folds the results of the separate
        /// conditions into one answer.
        /// </summary>
        [SerializeField] [Label("邏輯")] private LogicOperatorType _logic;
        
        [SerializeField] [Label("回合開始時觸發")] [ReorderableList]
        private System.Collections.Generic.List<CombatEventAction> _actions = new System.Collections.Generic.List<CombatEventAction>();

        [SerializeField] [Label("動作開始時觸發")] [ReorderableList]
        private System.Collections.Generic.List<CombatEventAction> _afterActions = new System.Collections.Generic.List<CombatEventAction>();

        [SerializeField] [Label("動作結束後觸發")] [ReorderableList]
        private System.Collections.Generic.List<CombatEventAction> _afterResult = new System.Collections.Generic.List<CombatEventAction>();

        public bool Check(CombatManager combatManager)
        {
            // Every condition is evaluated, since ToArray forces the whole Select, and the bool
            // array goes to LogicOp together with _logic; an empty condition list gives whatever
            // LogicOp returns for an empty array.
            return GameStatUtils
                .LogicOp(_conditions.Select(x => x.Check(combatManager)).ToArray(), _logic);
        }
        
        /// <summary>
        /// Runs _actions, the list labelled as firing at round start, not _afterActions.
        /// </summary>
        public IEnumerator ExecuteBeforeAction(CombatManager combatManager)
        {
            if (!Check(combatManager))
            {
                // When the check fails, a single null is yielded before the method ends, so the
                // enumerator still produces one step.
                yield return null;
                yield break;
            }

            foreach (var eventAction in _actions)
            {
                yield return eventAction.Action(combatManager);
            }
        }

        public IEnumerator ExecuteAfterAction(CombatManager combatManager)
        {
            if (!Check(combatManager))
            {
                yield return null;
                yield break;
            }

            foreach (var eventAction in _afterActions)
            {
                yield return eventAction.Action(combatManager);
            }
        }

        public IEnumerator ExecuteAfterResult(CombatManager combatManager)
        {
            if (!Check(combatManager))
            {
                yield return null;
                yield break;
            }

            foreach (var eventAction in _afterResult)
            {
                yield return eventAction.Action(combatManager);
            }
        }
    }
}
