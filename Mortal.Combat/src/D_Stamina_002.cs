/*
 * Blocks stamina restoration through a counter on the source's stats: Init decrements it and
 * Remove increments it, so each applied instance is undone exactly once and stacked instances stay
 * balanced.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
      menuName = "Mortal/決鬥/狀態效果/數值/持續傷害與停止/停止氣力恢復",
      fileName = "D_StopRestoreStamina")]
    public class D_Stamina_002 : CombatStateEffectUnitScriptable
    {
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            param.Source.Stat.CanRestoreStaminaCount--;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.CanRestoreStaminaCount++;
            yield return null;
        }
    }
}
