/*
 * Locks the source's ultimate checks by incrementing LockUltimateCheckCount in Init and
 * decrementing it in Remove. Because this is a counter, several active effects stack, and each
 * Init needs exactly one matching Remove to bring the count back.
 */
using Mortal.Core;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/絕招與鎖定/鎖定絕招", fileName = "B_Stat_022")]
    public class B_Stat_022 : CombatStateEffectUnitScriptable
    {
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var source = param.Source;
            source.Stat.LockUltimateCheckCount++;
            
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var source = param.Source;
            source.Stat.LockUltimateCheckCount--;

            yield return null;
        }
    }
}
