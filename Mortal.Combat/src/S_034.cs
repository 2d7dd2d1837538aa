/*
 * Restores _addStamina stamina to the holder at the start of each round, before anyone acts, but
 * only while the holder has no debuff; with a debuff nothing happens and no cast UI is shown.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using System.Collections.Generic;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(
      menuName = "Mortal/決鬥/狀態效果/特殊/氣力系/參同密契",
      fileName = "S_034")]
    public class S_034 : CombatStateEffectUnitScriptable
    {

        [SerializeField, Label("氣力回復")] private int _addStamina = 1;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatManager combatManager = param.CombatManager;
            if (!source.HasDebuffEffect())
            {
                yield return param.UI.Cast();

                yield return combatManager.DisplayStamina(_addStamina, source);
                yield return source.ModifyStamina(_addStamina);

                yield return param.UI.CastFinish();
            }
        }
    }
}
