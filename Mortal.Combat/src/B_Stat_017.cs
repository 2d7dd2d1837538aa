/*
 * Sets the source's Xingyi level to a fixed value while the effect lasts. Remove writes 0,
 * whatever the level was before. Effects that read this level at their own Init see the new value
 * only if this Init ran first.
 */
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/精通與境界/設定形意拳精通等級", fileName = "B_Stat_017")]

    public class B_Stat_017 : CombatStateEffectUnitScriptable
    {
        [UnityEngine.SerializeField, NaughtyAttributes.Label("等級")]
        private int _level;
        
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // Overwrites rather than adds to any existing level.
            param.Source.Stat.Data.Xingyi = _level;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.Data.Xingyi = 0;
            yield return null;
        }
    }
}
