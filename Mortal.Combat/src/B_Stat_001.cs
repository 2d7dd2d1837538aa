/*
 * Copies a fraction of one of the source's stats onto several stats of a chosen character, as a
 * modifier that lasts for the effect's lifetime. Init computes the modifier and adds it once under
 * the effect key, and Remove takes it off by that key.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/其他/自身數值影響其他數值", fileName = "B_Stat_001")]

    public class B_Stat_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("主要數值")]
        private CombatStatType _statType = CombatStatType.內力;
        [SerializeField, Label("影響數值")]
        private CombatStatType[] _relationStat;
        [SerializeField, Label("對象")]
        private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var effect = param.Effect;
            var source = param.Source;
            var target = GetController(_character, param);
            // The value is read from the source, not the target, and only at Init, so later
            // changes to this stat do not update the bonus. Example: FinalValue 80 at rate 0.25
            // adds 20 to each listed stat.
            var mainValue = source.Stat.GetStatItem(_statType).FinalValue;
            var modifyValue = Mathf.RoundToInt(mainValue * _rate);
            foreach (var stat in _relationStat)
            {
                target.Stat.GetStatItem(stat).AddModify(effect.Key, modifyValue);
            }
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            // GetController must resolve to the same character as in Init, or the modifiers added
            // there stay on.
            var target = GetController(_character, param);
            foreach (var stat in _relationStat)
            {
                target.Stat.GetStatItem(stat).RemoveModify(param.Effect.Key);
            }
            yield return null;
        }
    }
}
