/*
 * Runs a list of condition-action stages strictly in order, one stage per successful Execute.
 * _currentState is a field on the asset, so progress carries over between uses until Reset puts it
 * back to the first stage.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/對話事件", fileName = "CombatTalkingEvent")]
    public class CombatTalkingEventData : ScriptableObject
    {
        [SerializeField, Label("目前進度"), ReadOnly] private int _currentState = 0;
        [SerializeField, Label("條件動作"), ReorderableList] private List<CombatEventConditionAction> _conditionAction = new List<CombatEventConditionAction>();

        public void Reset()
        {
            _currentState = 0;
        }

        public bool Check(CombatManager combatManager)
        {
            // Once every stage has run, Check always answers false, so Execute does nothing more.
            if (_currentState >= _conditionAction.Count) return false;
            return _conditionAction[_currentState].Check(combatManager);
        }

        public IEnumerator Execute(CombatManager combatManager)
        {
            if (Check(combatManager))
            {
                CombatEventConditionAction action = _conditionAction[_currentState];
                yield return action.ExecuteAfterAction(combatManager);
                // The stage advances only after its action has finished.
                _currentState++;
            }
            yield return null;
        }
    }
}
