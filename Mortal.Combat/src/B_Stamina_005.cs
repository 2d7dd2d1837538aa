/*
 * Gives the source extra stamina after an action result, but only when the target's current action
 * was an attack that missed. The amount is shown before it is applied.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/回復/迴避成功額外氣力", fileName = "B_Stamina_005")]
    public class B_Stamina_005 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// The inspector limits this to 1–20. The same value is both displayed and added, so the
        /// shown number always matches the change.
        /// </summary>
        [SerializeField, Label("額外氣力")]
        [MinValue(1), MaxValue(20)]
        private int _addStamina = 1;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var manager = param.CombatManager;
            var target = param.Target;
            var source = param.Source;
            
            //只有當敵方攻擊時
            if (target.CurrentActionResult.IsAnyAttackAction() && !target.CurrentActionResult.IsHit)
            {
                yield return manager.DisplayStamina(_addStamina, source);
                yield return source.ModifyStamina(_addStamina);
            }
        }
    }
}
