/*
 * Event action that changes one side's 毒藥 or 麻痺 accumulation by a fixed amount or a percentage of
 * that accumulation's maximum. It follows the same order as the stat action: pick the controller,
 * convert the number, shake on a negative change, then yield the controller's modify coroutine.
 * There is no effect or display step here.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/修改累積值", fileName = "ModifyWeaponValue")]
    public class CombatEventActionModifyWeaponValue : CombatEventAction
    {
        private enum ModifyStatType
        {
            毒藥 = 1,
            麻痺 = 2,
        }

        private enum ValueType
        {
            數值 = 1,
            百分比 = 2,
        }

        [SerializeField, Label("角色")]
        private CombatCharacterType _character = CombatCharacterType.我方;

        [SerializeField, Label("類型")]
        private ModifyStatType _type = ModifyStatType.毒藥;

        [SerializeField, Label("數值類型")]
        private ValueType _valueType = ValueType.數值;

        [SerializeField, Label("數值")]
        int _value;

        public override IEnumerator Action(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            switch (_type)
            {
                case ModifyStatType.毒藥:
                    {
                        int value = GetValue(_valueType, _value, controller.Stat.MaxPoisonValue);
                        if (value < 0)
                        {
                            // The shake runs as its own coroutine on the manager, and the returned
                            // Coroutine is yielded, so the action still waits for the shake to end
                            // before modifying the value.
                            var talk = combatManager.StartCoroutine(controller.Shake(0.1f));
                            yield return talk;
                        }
                        yield return controller.ModifyPoisonValue(value);
                        break;
                    }
                case ModifyStatType.麻痺:
                    {
                        // Percentages for 麻痺 use MaxParalyzedValue, while 毒藥 uses MaxPoisonValue.
                        int value = GetValue(_valueType, _value, controller.Stat.MaxParalyzedValue);
                        if (value < 0)
                        {
                            var talk = combatManager.StartCoroutine(controller.Shake(0.1f));
                            yield return talk;
                        }
                        yield return controller.ModifyParalyzedValue(value);
                        break;
                    }
            }
            yield return null;
        }

        /// <summary>
        /// 數值 passes the number through; 百分比 scales max by the configured number over 100 with
        /// rounding, e.g. 50 of a max of 80 gives 40.
        /// </summary>
        private int GetValue(ValueType type, int value, int max)
        {
            if (type == ValueType.數值)
            {
                return value;
            }

            float rate = (_value / 100f);
            return Mathf.RoundToInt(max * rate);
        }
    }
}
