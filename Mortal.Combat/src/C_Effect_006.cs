/*
 * Deals health or stamina damage to one side, wrapped in the effect UI's Cast and CastFinish
 * calls. Action computes a negative amount first. It then plays the optional VFX, shakes the
 * target, shows the number through the combat manager and applies it with ModifyHealth or
 * ModifyStamina. The damage is either a fraction of the target's current value or a dice roll with
 * an optional bonus from the source's stat.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/通用指令觸發/觸發傷害_條件", fileName = "C_Effect_006")]
    public class C_Effect_006 : C_Effect_Base
    {
        [Header("傷害設定")]
        [SerializeField, Label("對象")] private CombatCharacterType _castType = CombatCharacterType.我方;
        [SerializeField, Label("使用百分比")] private bool _usePercentageDamage;
        /// <summary>
        /// A fraction in 0..1 of the target's current health or stamina, chosen by _damageType.
        /// </summary>
        [SerializeField, Label("百分比"), ShowIf("_usePercentageDamage"), MinValue(0), MaxValue(1)] private float _percentageDamage;
        [SerializeField, Label("傷害類型")] private CombatDamageType _damageType = CombatDamageType.血量;
        [SerializeField, Label("傷害"), ShowIf("NotUsePercentageDamage")] private DiceStatItem _damage;
        [SerializeField, Label("使用屬性加成"), ShowIf("NotUsePercentageDamage")] private bool _useStatAddition;
        [SerializeField, Label("屬性加成"), ShowIf("_useStatAddition")] private CombatStatType _statType = CombatStatType.內力;
        /// <summary>
        /// Used as a percent of the stat's FinalValue: stat 50 at rate 1 gives a 50% bonus.
        /// </summary>
        [SerializeField, Label("加成率"), ShowIf("_useStatAddition")] private float _rate = 1;

        [Header("特效")]
        [SerializeField, Label("施展特效")] private bool _castVFX;
        [SerializeField, ShowIf("_castVFX"), Label("特效")] private CombatVFXItem _vfxItem;
        /// <summary>
        /// Drives the ShowIf attributes that hide the dice fields in percentage mode.
        /// </summary>
        private bool NotUsePercentageDamage { get => !_usePercentageDamage; }
        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            var combatManager = param.CombatManager;
            var source = param.Source;
            var target = GetController(_castType, param);
            var ui = param.Effect.UI;

            yield return ui.Cast();
            var finalDamage = 0;
            if (_usePercentageDamage)
            {
                var currentValue = _damageType == CombatDamageType.血量 ?
                target.Stat.CurrentHealth :
                target.Stat.CurrentStamina;

                // Example: current health 80 at 0.25 gives 20, which is applied as -20.
                // Mathf.RoundToInt rounds .5 to the nearest even number.
                var damage = Mathf.RoundToInt(currentValue * _percentageDamage);
                finalDamage = damage * -1;
            }
            else
            {
                var additionDmg = 0;

                var diceResult = DiceUtils.GetDiceResult(_damage.Dice, _damage.Sides);

                var baseDmg = _damage.Base + diceResult.Result;
                if (_useStatAddition)
                {
                    // Example: base 5 plus a dice roll of 7 gives 12. Stat 50 at rate 1 gives 0.5,
                    // so the bonus is 6 and the final amount is -18.
                    var statAdditionPct = source.Stat.GetStatItem(_statType).FinalValue * _rate / 100;
                    additionDmg = Mathf.RoundToInt(baseDmg * statAdditionPct);
                }

                // The amount is kept negative, and that same signed value goes to both the display
                // and the Modify call.
                finalDamage = (baseDmg + additionDmg) * -1;
            }

            if (_castVFX)
            {
                yield return HandleVfxItem(source, _vfxItem, param);
            }

            // The shake runs after any VFX and before the number is shown.
            yield return target.Shake(0.1f);

            if (_damageType == CombatDamageType.血量)
            {
                // The number is displayed before the stat change is applied.
                yield return combatManager.DisplayHealth(finalDamage, target);
                yield return target.ModifyHealth(finalDamage);
            }
            else
            {
                yield return combatManager.DisplayStamina(finalDamage, target);
                yield return target.ModifyStamina(finalDamage);
            }

            yield return ui.CastFinish();
        }
    }
}
