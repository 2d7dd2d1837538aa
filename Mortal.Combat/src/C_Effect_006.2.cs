/*
 * Rolls dice for a hit on health or stamina, optionally scales it by one of the source's stats,
 * and applies it to the side picked by _castType. Action overrides the C_Effect_Base step and
 * yields each stage in turn. The stages are the cast animation, the roll, the optional VFX from
 * the source, a target shake, the display and the change, and then the cast-finish animation. Each
 * stage starts only after the previous one completes.
 */
using System.Collections;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/觸發傷害_條件", fileName = "C_Effect_006")]
    public class C_Effect_006 : C_Effect_Base
    {
        [Header("傷害設定")]
        [SerializeField, Label("對象")]
        private CombatCharacterType _castType = CombatCharacterType.我方;
        [SerializeField, Label("傷害類型")]
        private CombatDamageType _damageType = CombatDamageType.血量;
        /// <summary>
        /// Dice count, sides and a flat base; the rolled total is added to Base.
        /// </summary>
        [SerializeField, Label("傷害")]
        private DiceStatItem _damage;
        [SerializeField, Label("使用屬性加成")]
        private bool _useStatAddition;
        [SerializeField, Label("屬性加成"), ShowIf(nameof(_useStatAddition))]
        private CombatStatType _statType = CombatStatType.內力;
        /// <summary>
        /// Percent rate, so 100 makes the bonus equal to the stat value times the base damage.
        /// </summary>
        [SerializeField, Label("加成率"), ShowIf(nameof(_useStatAddition))]
        private float _rate = 1f;
        
        
        [Header("特效")]
        [SerializeField, Label("施展特效")]
        private bool _castVFX;
        [SerializeField, Label("特效"), ShowIf(nameof(_castVFX))]
        private CombatVFXItem _vfxItem;
        
        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            var combatManager = param.CombatManager;
            var source = param.Source;
            var target = GetController(_castType, param);
            var ui = param.Effect.UI;
            yield return ui.Cast();
            
            int statDamage = 0;
            
            // 擲骰
            DiceResult result = DiceUtils.GetDiceResult(_damage.Dice, _damage.Sides);
            int baseDamage = _damage.Base + result.Result;
            if (_useStatAddition)
            {
                // Turns the stat into a multiplier of stat × _rate / 100; for example, a stat of
                // 20 at rate 5 gives 1.0.
                float damage = source.Stat.GetStatItem(_statType).FinalValue * _rate / 100f;
                // Bonus is the base damage times that multiplier, rounded; a base of 7 with
                // multiplier 1.0 adds 7.
                statDamage = Mathf.RoundToInt(baseDamage * damage);
            }

            // The sum is negated before being passed on, so base 7 plus bonus 7 becomes -14.
            int finalDamage = (baseDamage + statDamage) * -1;
            
            // 施展特效
            if (_castVFX)
            {
                yield return HandleVfxItem(source, _vfxItem, param);
            }

            // Shake runs after the VFX wait and before any numbers appear.
            yield return target.Shake(0.1f);

            // 施予傷害
            if (_damageType == CombatDamageType.血量)
            {
                // The display runs before the actual change, and any damage type other than 血量
                // goes to stamina.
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
