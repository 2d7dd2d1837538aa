/*
 * Makes spending stamina also cost health for the source, using a counter that Init decrements and
 * Remove increments.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
     menuName = "Mortal/決鬥/狀態效果/狀態/消費氣同時損傷血量",
     fileName = "D_Stamina_003")]
    public class D_Stamina_003 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("損血加成")]
        private float _rate = 1f;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // The rate is a single shared value, so with several instances the last Init wins, and
            // Remove leaves the value as it is.
            param.Source.Stat.ReduceHealthRateWhenCostStamina = _rate;
            param.Source.Stat.ReduceHealthWhenCostStaminaCount--;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.ReduceHealthWhenCostStaminaCount++;
            yield return null;
        }
    }
}
