/*
 * Compares the assigned flag's current State with _value using the configured operator, through
 * GameStatUtils.StatCompare.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，判斷旗標數值條件
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/條件/旗標數值", fileName = "Flag")]
    public class CombatEventConditionFlag : CombatEventCondition
    {
        [SerializeField, Label("旗標")] private FlagData _flagData;
        [SerializeField, Label("邏輯運算")] private StatCompareType _op;
        [SerializeField, Label("比較值")] private int _value;

        public override bool Check(CombatManager combatManager)
        {
            // An unassigned flag logs an error naming this asset and fails the condition instead
            // of throwing.
            if (_flagData == null)
            {
                Debug.LogError($"{name} 未設定旗標");
                return false;
            }

            return GameStatUtils.StatCompare(_flagData.State, _value, _op);
        }
    }
}
