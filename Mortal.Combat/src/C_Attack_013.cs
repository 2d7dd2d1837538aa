/*
 * Removes a percentage of the health or stamina of the controller picked by _castType. It needs
 * both source and target alive and a passing _rate roll. GetDamage computes the amount from either
 * the maximum or the current value, and ApplyAfterResult negates it and applies it. When GetDamage
 * returns 0 or less, the effect ends before any Cast UI or VFX.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/支援/每回合百分比傷害", fileName = "C_Attack_013")]
    public class C_Attack_013 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// Selects whether the percentage is taken of the stat's maximum or its current value.
        /// </summary>
        private enum PercentageBase
        {
            最大值 = 1,
            當前值 = 2,
        }

        [SerializeField, Label("對象")] private CombatCharacterType _castType = CombatCharacterType.敵方;
        [SerializeField, Label("發動機率"), MinValue(0), MaxValue(1)] private float _rate = 1f;
        [SerializeField, Label("傷害類型")] private CombatDamageType _damageType = CombatDamageType.血量;
        [SerializeField, Label("計算基準")] private PercentageBase _percentageBase = PercentageBase.最大值;
        [SerializeField, Label("百分比"), MinValue(0), MaxValue(1)] private float _percentage = 0.05f;
        [SerializeField, Label("最低傷害"), MinValue(0)] private int _minDamage = 1;
        [SerializeField, Label("不會致死")] private bool _nonLethal;
        [SerializeField, Label("特效")] private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var combatManager = param.CombatManager;
            var target = GetController(_castType, param);
            if (param.Source.IsDead || target.IsDead)
            {
                yield break;
            }
            if (Random.value > _rate)
            {
                yield break;
            }
            var damage = GetDamage(target);
            // A zero result ends early. This happens, for example, with non-lethal health damage
            // on a target at 1 health, since the cap of current - 1 is 0.
            if (damage <= 0)
            {
                yield break;
            }

            yield return param.UI.Cast();
            yield return HandleVfxItem(param.Source, _vfxItem, param);
            yield return target.Shake(0.1f);
            // The positive amount is negated for display and modification, so 6 damage becomes -6.
            var value = damage * -1;
            if (_damageType == CombatDamageType.血量)
            {
                yield return combatManager.DisplayHealth(value, target);
                yield return target.ModifyHealth(value);
                combatManager.AddGameLog($"{target.CharacterName}血量{value}");
            }
            else
            {
                yield return combatManager.DisplayStamina(value, target);
                yield return target.ModifyStamina(value);
                combatManager.AddGameLog($"{target.CharacterName}氣力{value}");
            }
            yield return param.UI.CastFinish();
        }

        private int GetDamage(CombatActionController target)
        {
            var stat = target.Stat;
            var isHealth = _damageType == CombatDamageType.血量;
            var current = isHealth ? stat.CurrentHealth : stat.CurrentStamina;
            var max = isHealth ? stat.MaxHealthValue : stat.MaxStamina.FinalValue;
            // The stat value times _percentage is rounded, then raised to at least _minDamage. For
            // example, maximum health 120 at 0.05 gives 6.
            var damage = Mathf.Max(Mathf.RoundToInt((_percentageBase == PercentageBase.最大值 ? max : current) * _percentage), _minDamage);
            if (_nonLethal & isHealth)
            {
                // Non-lethal caps health damage at current - 1. At 4 current health, 6 becomes 3.
                damage = Mathf.Min(damage, current - 1);
            }
            // A final cap at the current value keeps the loss from exceeding what remains.
            return Mathf.Min(damage, current);
        }
    }
}
