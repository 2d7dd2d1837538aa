/*
 * Lets the source ignore talk debuffs while the effect is active by raising IgnoreTalkDebuffCount
 * in Init and lowering it in Remove. Because it is a counter, overlapping effects stack, and each
 * Init needs exactly one Remove.
 */
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    /*
    173.韧力
        無視嘴攻減益
        諸如：拈花指、小無相功、金剛不壞、萬毒不侵、詠春金剛
    */
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/減傷與免疫/無視嘴攻減益", fileName = "B_Stat_029")]
    public class B_Stat_029 : CombatStateEffectUnitScriptable
    {
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var castTarget = param.Source;
            castTarget.Stat.IgnoreTalkDebuffCount++;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var castTarget = param.Source;
            castTarget.Stat.IgnoreTalkDebuffCount--;
            yield return null;
        }
    }
}
