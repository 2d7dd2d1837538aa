/*
 * Turns the source's attack combo count into a stamina change on a chosen character after a hit.
 * The display and the change are wrapped in the UI cast and cast-finish steps.
 */
using Mortal.Core;
using System.Collections;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/連擊相關/傷害_連擊數_對象氣力", fileName = "B_Stamina_006")]

    public class B_Stamina_006 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("施展對象")]
        private CombatCharacterType _castType = CombatCharacterType.我方;

        [SerializeField, Label("氣力加成")]
        private float _staminaRate = 1f;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var combatManager = param.CombatManager;
            var target = GetController(_castType, param);
            var source = param.Source;
            
            var comboCount = source.Stat.AttackComboCount;
            
            // Runs only when the source's own action is an attack that hit; misses and non-attacks
            // do nothing.
            if (source.CurrentActionResult.IsAnyAttackAction() && source.CurrentActionResult.IsHit)
            {
                // Mathf.RoundToInt rounds halves to even, so combo 3 at rate 1.5 gives 4.5, which
                // becomes 4. A combo of 0 yields 0, but the UI cast still plays.
                var costStamina = Mathf.RoundToInt(comboCount * _staminaRate);
                yield return param.UI.Cast();
                yield return combatManager.DisplayStamina(costStamina, target);
                yield return target.ModifyStamina(costStamina);
                yield return param.UI.CastFinish();
            }
        }
    }
}
