/*
 * Compares the manager's CurrentRounds, on the left, with the fixed _round, on the right, using
 * the chosen operator.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，判斷回合數條件
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/條件/回合數", fileName = "Round")]
    public class CombatEventConditionRound : CombatEventCondition
    {
        [SerializeField, Label("邏輯運算")] private StatCompareType _op;
        [SerializeField, Label("回合數")] private int _round;

        public override bool Check(CombatManager combatManager)
        {
            return GameStatUtils.StatCompare(combatManager.CurrentRounds, _round, _op);
        }
    }
}
