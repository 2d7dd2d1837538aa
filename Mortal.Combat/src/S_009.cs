/*
 * After the result of a 備揍 action with a combo above 1, converts the source's attack combo into
 * stamina, then resets the combo and refreshes its display.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
     menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/萬劍歸宗",
     fileName = "S_009")]
    public class S_009 : CombatStateEffectUnitScriptable
    {
        [SerializeField, NaughtyAttributes.Label("連擊加成率")]
        private float _rate;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            int combo = source.Stat.AttackComboCount;
            if (source.CurrentActionResult.Action == CombatActionType.備揍 && combo > 1)
            {
                // For example, a combo of 4 at a rate of 0.5 restores 2 stamina; a combo of 1 or 0
                // gives nothing and keeps the combo.
                int stamina = Mathf.RoundToInt(combo * _rate);
                yield return param.CombatManager.DisplayStamina(stamina, source);
                yield return source.ModifyStamina(stamina);
                source.Stat.AttackComboCount = 0;
                yield return source.UpdateAttackCombo();
            }
        }
    }
}
