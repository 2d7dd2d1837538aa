/*
 * Asset that steps through a list of condition actions one at a time. _currentState points at the
 * next entry: Check tests only that entry, and Execute runs it and then advances. The index is
 * serialized on the asset, so Reset is needed to start over.
 */
using System.Collections;
using System.Collections.Generic;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/對話事件", fileName = "CombatTalkingEvent")]
    public class CombatTalkingEventData : ScriptableObject
    {
        [SerializeField, Label("條件動作"), ReorderableList]
        List<CombatEventConditionAction> _conditionAction = new List<CombatEventConditionAction>();

        [SerializeField, Label("目前進度"), ReadOnly]
        int _currentState;

        public void Reset()
        {
            _currentState = 0;
        }

        public bool Check(CombatManager combatManager)
        {
            // False once every entry has run, which also covers an empty list.
            return _currentState < _conditionAction.Count && _conditionAction[_currentState].Check(combatManager);
        }

        public IEnumerator Execute(CombatManager combatManager)
        {
            if (Check(combatManager))
            {
                CombatEventConditionAction item = _conditionAction[_currentState];
                yield return item.ExecuteAfterAction(combatManager);
                // Advances only after the entry's action finishes, so a failed check leaves the
                // same entry waiting for a later call.
                _currentState++;
            }
            yield return null;
        }
    }
}
