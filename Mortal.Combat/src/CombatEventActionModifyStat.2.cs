/*
 * Event action that changes one side's 血量 or 氣力 by a fixed amount or a percentage of that stat's
 * maximum. Action picks the controller, converts the configured number with GetValue, optionally
 * plays an effect through CreateVFX, shakes the character when the change is negative, shows the
 * change through the manager and finally applies it to the controller. Each step is yielded in
 * turn, so the effect and display run before the stat changes.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/修改數值", fileName = "ModifySta")]
    public class CombatEventActionModifyStat : CombatEventAction
    {
        private enum ModifyStatType
        {
            血量 = 1,
            氣力 = 2,
        }

        private enum ValueType
        {
            數值 = 1,
            百分比 = 2,
        }

        [SerializeField, Label("角色")]
        private CombatCharacterType _character = CombatCharacterType.我方;

        [SerializeField, Label("類型")]
        private ModifyStatType _type = ModifyStatType.血量;

        [SerializeField, Label("數值類型")]
        private ValueType _valueType = ValueType.數值;

        [SerializeField, Label("數值")]
        int _value;

        [SerializeField, Label("使用特效")]
        bool _useVFX;

        /// <summary>
        /// Shown in the inspector only when _useVFX is set, and Action reads it only in that case.
        /// </summary>
        [SerializeField, ShowIf("_useVFX"), Label("特效")]
        CombatVFXItem _vfxItem;

        public override IEnumerator Action(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            switch (_type)
            {
                case ModifyStatType.血量:
                    {
                        // For 百分比 the percentage is taken of MaxHealthValue; for 數值 the maximum is
                        // ignored.
                        int value = GetValue(_valueType, _value, controller.Stat.MaxHealthValue);
                        if (_useVFX)
                        {
                            yield return CreateVFX(combatManager);
                        }

                        // Only negative changes shake the character; zero and gains skip it.
                        if (value < 0) yield return controller.Shake(0.1f);
                        // The change is displayed before ModifyHealth applies it to the
                        // controller.
                        yield return combatManager.DisplayHealth(value, controller);
                        yield return controller.ModifyHealth(value);
                        break;
                    }
                case ModifyStatType.氣力:
                    {
                        // For stamina the maximum comes from MaxStamina.FinalValue rather than a
                        // plain value.
                        int value = GetValue(_valueType, _value, controller.Stat.MaxStamina.FinalValue);
                        if (_useVFX)
                        {
                            yield return CreateVFX(combatManager);
                        }
                        if (value < 0) yield return controller.Shake(0.1f);
                        yield return combatManager.DisplayStamina(value, controller);
                        yield return controller.ModifyStamina(value);
                        break;
                    }
            }
            yield return null;
        }

        /// <summary>
        /// 數值 returns the number as given; 百分比 divides the configured number by 100 and scales max
        /// with rounding, e.g. 30 of a max of 250 gives 75 and -10 of 200 gives -20.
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

        /// <summary>
        /// Plays this action's own _vfxItem on the chosen character: position from the item's
        /// anchor, mirroring only for relative items on a character not on the right, EnemyPrefab
        /// for a right-side character, then waits the item's duration.
        /// </summary>
        private IEnumerator CreateVFX(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            Vector3 pos = controller.Character.GetVFXPosition(_vfxItem.Position);
            bool reverse = _vfxItem.Relative ? !controller.Character.RightPosition : false;
            var prefab = controller.Character.RightPosition ? _vfxItem.EnemyPrefab : _vfxItem.Prefab;
            combatManager.CreateVFX(prefab, pos, reverse);
            SoundManager.Instance.PlaySound(_vfxItem.Sound.Key);
            yield return new WaitForSeconds(_vfxItem.Duration);
        }
    }
}
