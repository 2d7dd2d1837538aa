/*
 * Compares one of the chosen side's health or stamina values with _value using the chosen
 * operator. GetStat maps the selected StatType to an integer read from the controller's Stat.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，判斷血量或氣力條件
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/條件/決鬥數值", fileName = "CombatStat")]
    public class CombatEventConditionStat : CombatEventCondition
    {
        private enum StatType
        {
            血量百分比 = 1,
            血量值 = 2,
            氣力 = 3
        }

        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("類型")] private StatType _type = StatType.血量百分比;
        [SerializeField, Label("邏輯運算")] private StatCompareType _op;
        [SerializeField, Label("數值")] private int _value;

        public override bool Check(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            return GameStatUtils.StatCompare(GetStat(controller), _value, _op);
        }

        private int GetStat(CombatActionController controller)
        {
            switch (_type)
            {
                case StatType.血量百分比:
                    // CurrentHealthPct is rounded to the nearest integer before comparison, so
                    // 49.6 compares as 50 and 49.4 as 49.
                    return Mathf.RoundToInt(controller.Stat.CurrentHealthPct);
                case StatType.血量值:
                    return controller.Stat.CurrentHealth;
                case StatType.氣力:
                    return controller.Stat.CurrentStamina;
            }

            // Any value that matches no case, such as 0, which lies outside the enum's 1–3 values,
            // is compared as 0.
            return 0;
        }
    }
}
