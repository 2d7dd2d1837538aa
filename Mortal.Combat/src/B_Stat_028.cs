/*
 * Raises the source's Intention according to its TotalMartial. Init adds one keyed modifier
 * computed from the ratio of TotalMartial to _max, and Remove removes it.
 */
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    /*
    172.陽剛。
        提高意圖值
        諸如：少林長拳、少林拳法、少林棍法、大金剛拳、伏虎拳
    */
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/總武學加成/總武學影響意圖", fileName = "B_Stat_028")]
    public class B_Stat_028 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("最大值")]
        private int _max = 350;
        [SerializeField, Label("加成")]
        private float _rate = 1;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var castTarget = param.Source;
            var key = param.Effect.Key;
            var martial = castTarget.Stat.Data.TotalMartial;
            // The float cast keeps the ratio from truncating to 0. For example, TotalMartial 175
            // with _max 350 and _rate 1 gives 0.5 × 100 = 50. Nothing caps the result, so a
            // TotalMartial of 700 gives 200.
            int addValue = Mathf.RoundToInt((float)martial / _max * _rate * 100);
            castTarget.Stat.Intention.AddModify(key, addValue);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var castTarget = param.Source;
            var key = param.Effect.Key;
            castTarget.Stat.Intention.RemoveModify(key);
            yield return null;
        }
    }
}
