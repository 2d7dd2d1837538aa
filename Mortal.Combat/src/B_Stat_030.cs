/*
 * Lets the source ignore damage absorption while the effect is active by incrementing
 * IgnoreDamageAbsorbCount in Init and decrementing it in Remove. Overlapping effects stack on the
 * counter, so Init and Remove must stay paired.
 */
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    /*
    229.不受格檔影響
    */
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/減傷與免疫/無視減傷", fileName = "B_Stat_030")]
    public class B_Stat_030 : CombatStateEffectUnitScriptable
    {
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var castTarget = param.Source;
            castTarget.Stat.IgnoreDamageAbsorbCount++;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var castTarget = param.Source;
            castTarget.Stat.IgnoreDamageAbsorbCount--;
            yield return null;
        }
    }
}
