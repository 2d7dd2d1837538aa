/*
 * Compares CurrentRounds, on the left, with the flag's State, on the right, using the chosen
 * operator. This lets a flag value set elsewhere decide the round threshold. _flagData must be
 * assigned, because it is read without a null check.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，比較回合數條件
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/條件/旗標回合數", fileName = "RoundFlag")]
    public class CombatEventConditionRoundFlag : CombatEventCondition
    {
        [SerializeField, Label("邏輯運算")] private StatCompareType _op;
        [SerializeField, Label("旗標回合")] private FlagData _flagData;

        public override bool Check(CombatManager combatManager)
        {
            var left = combatManager.CurrentRounds;
            var right = _flagData.State;
            return GameStatUtils.StatCompare(left, right, _op);
        }
    }
}
