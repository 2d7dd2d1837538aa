/*
 * Changes one side's accumulated poison or paralysis value by a flat amount or by a percentage of
 * that value's maximum. A negative amount first shakes the character; the shake is started on the
 * CombatManager as a separate coroutine and waited on. The controller then applies the change.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/修改累積值", fileName = "ModifyWeaponValue")]
    public class CombatEventActionModifyWeaponValue : CombatEventAction
    {
        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("類型")] private ModifyStatType _type = ModifyStatType.毒藥;
        [SerializeField, Label("數值")] private int _value;
        [SerializeField, Label("數值類型")] private ValueType _valueType = ValueType.數值;

        private enum ModifyStatType
        {
            毒藥 = 1,
            麻痺 = 2
        }

        private enum ValueType
        {
            數值 = 1,
            百分比 = 2
        }

        public override IEnumerator Action(CombatManager combatManager)
        {
            CombatActionController controller = combatManager.GetActionController(_character);
            int value;
            switch (_type)
            {
                case ModifyStatType.毒藥:
                    // Poison percentages use MaxPoisonValue as the base, and paralysis percentages
                    // use MaxParalyzedValue.
                    value = GetValue(_valueType, _value, controller.Stat.MaxPoisonValue);
                    if (value < 0)
                    {
                        // Yielding the returned Coroutine makes this action wait until the shake
                        // has finished before the value changes.
                        Coroutine shake = combatManager.StartCoroutine(controller.Shake(0.1f));
                        yield return shake;
                    }
                    yield return controller.ModifyPoisonValue(value);
                    break;
                case ModifyStatType.麻痺:
                    value = GetValue(_valueType, _value, controller.Stat.MaxParalyzedValue);
                    if (value < 0)
                    {
                        Coroutine shake = combatManager.StartCoroutine(controller.Shake(0.1f));
                        yield return shake;
                    }
                    yield return controller.ModifyParalyzedValue(value);
                    break;
            }
            yield return null;
        }

        private int GetValue(ValueType type, int value, int max)
        {
            if (type == ValueType.數值) return value;

            // Percentage mode reads the _value field. 50 with a maximum of 30 gives 15, and 10 of
            // 25 gives 2.5, which Mathf.RoundToInt rounds to the even 2.
            float percent = _value / 100f;
            return Mathf.RoundToInt(max * percent);
        }
    }
}
