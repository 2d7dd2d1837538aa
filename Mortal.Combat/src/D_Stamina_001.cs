/*
 * Before each action, drains a share of the source's current stamina, waiting first for the
 * display and then for the stamina change.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
      menuName = "Mortal/決鬥/狀態效果/數值/持續傷害與停止/比例氣力傷害",
      fileName = "D_Stamina_Pct_X")]
    public class D_Stamina_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("降低氣力比例"), MinValue(0), MaxValue(1)]
        private float _rate;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            int staminaCount = source.Stat.CurrentStamina;
            // For example, 40 stamina at 0.25 gives -10; a result of 0 is pushed to -1 by the
            // clamp below, so the drain is never zero.
            int reduce = Mathf.RoundToInt(staminaCount * _rate) * -1;
            reduce = Mathf.Clamp(reduce, reduce, -1);
            yield return param.CombatManager.DisplayStamina(reduce, source);
            yield return source.ModifyStamina(reduce);
        }
    }
}
