/*
 * Changes one side's health or stamina by a flat amount or by a percentage of its maximum, with
 * optional effect and hit feedback. Action resolves the amount through GetValue, then plays the
 * effect, shakes the character for negative amounts, shows the number via the CombatManager and
 * only then applies the change. It waits on each step in that order.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/修改數值", fileName = "ModifySta")]
    public class CombatEventActionModifyStat : CombatEventAction
    {
        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("類型")] private ModifyStatType _type = ModifyStatType.血量;
        [SerializeField, Label("數值")] private int _value;
        [SerializeField, Label("數值類型")] private ValueType _valueType = ValueType.數值;
        [SerializeField, Label("使用特效")] private bool _useVFX;
        [SerializeField, Label("特效"), ShowIf("_useVFX")] private CombatVFXItem _vfxItem;

        private enum ModifyStatType
        {
            血量 = 1,
            氣力 = 2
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
                case ModifyStatType.血量:
                    value = GetValue(_valueType, _value, controller.Stat.MaxHealthValue);
                    if (_useVFX)
                    {
                        yield return CreateVFX(combatManager);
                    }
                    // Only a negative amount shakes the character; zero and positive amounts skip
                    // the shake.
                    if (value < 0)
                    {
                        yield return controller.Shake(0.1f);
                    }

                    // The number is displayed before ModifyHealth runs, so the popup appears ahead
                    // of the stat change.
                    yield return combatManager.DisplayHealth(value, controller);
                    yield return controller.ModifyHealth(value);
                    break;
                case ModifyStatType.氣力:
                    // Stamina percentages are taken of MaxStamina.FinalValue, while health
                    // percentages use MaxHealthValue.
                    value = GetValue(_valueType, _value, controller.Stat.MaxStamina.FinalValue);
                    if (_useVFX)
                    {
                        yield return CreateVFX(combatManager);
                    }
                    if (value < 0)
                    {
                        yield return controller.Shake(0.1f);
                    }

                    yield return combatManager.DisplayStamina(value, controller);
                    yield return controller.ModifyStamina(value);
                    break;
            }
            yield return null;
        }

        private int GetValue(ValueType type, int value, int max)
        {
            if (type == ValueType.數值) return value;

            // Percentage mode reads the _value field. With 25 and a maximum of 150, 150 * 0.25 =
            // 37.5, which Mathf.RoundToInt rounds to 38; -20 of 150 gives -30.
            float percent = _value / 100f;
            return Mathf.RoundToInt(max * percent);
        }

        /// <summary>
        /// Uses the same position, prefab and flip rules as the base HandleVfxItem but has no
        /// Prefab check, so it always spawns the chosen prefab and waits Duration seconds.
        /// </summary>
        private IEnumerator CreateVFX(CombatManager combatManager)
        {
            CombatActionController controller = combatManager.GetActionController(_character);
            Vector3 vfxPosition = controller.Character.GetVFXPosition(_vfxItem.Position);
            bool isFilp = _vfxItem.Relative ? !controller.Character.RightPosition : false;
            var vfxObject = controller.Character.RightPosition ? _vfxItem.EnemyPrefab : _vfxItem.Prefab;
            combatManager.CreateVFX(vfxObject, vfxPosition, isFilp);
            SoundManager.Instance.PlaySound(_vfxItem.Sound.Key);
            yield return new WaitForSeconds(_vfxItem.Duration);
        }
    }
}
