/*
 * Changes the source's stamina once, at Init, by a fraction of one of its own stats. There is no
 * Remove override, so the change persists after the effect ends.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/其他/自身數值影響氣力", fileName = "B_Stat_002")]

    public class B_Stat_002 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("主數值")]
        private CombatStatType _statType = CombatStatType.內力;
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var mainValue = param.Source.Stat.GetStatItem(_statType).FinalValue;
            // Example: FinalValue 120 at rate 0.05 gives 6; a rate of 0 passes 0.
            var modifyValue = Mathf.RoundToInt(mainValue * _rate);
            yield return param.Source.ModifyStamina(modifyValue);
        }
    }
}
