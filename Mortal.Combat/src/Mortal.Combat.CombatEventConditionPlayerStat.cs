/*
 * Compares the referenced stat's current value with _value using the selected operator. The
 * CombatManager argument is not used.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，判斷主角攻，防，精，內，輕功
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/條件/單一系統數值", fileName = "CombatStat")]
    public class CombatEventConditionPlayerStat : CombatEventCondition
    {
        [SerializeField, Label("數值")] private StatValueReference _stat;
        [SerializeField, Label("邏輯運算")] private StatCompareType _op;
        /// <summary>
        /// Two fields share the label 數值: _stat picks the stat, and this one is the number it is
        /// compared with.
        /// </summary>
        [SerializeField, Label("數值")] private int _value;

        public override bool Check(CombatManager combatManager)
        {
            return GameStatUtils.StatCompare(_stat.GetValue(), _value, _op);
        }
    }
}
