/*
 * Sets the source's strategy level to a fixed value while the effect lasts. Remove writes 0,
 * whatever the level was before Init.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/精通與境界/設定戰術等級", fileName = "B_Stat_005")]

    public class B_Stat_005 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("等級")]
        private int _level;
        
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            // Overwrites rather than adds, so with two such effects the last Init wins.
            param.Source.Stat.Data.StrategyLevel = _level;
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            param.Source.Stat.Data.StrategyLevel = 0;
            yield return null;
        }
    }
}
