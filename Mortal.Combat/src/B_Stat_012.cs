/*
 * For each of several main stats of the source, adds a fraction of its value to every related stat
 * of a chosen character. Each main stat gets its own modifier key, built from the effect key and
 * its index. Remove rebuilds the same keys to take them all off.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/其他/自身數值影響其他數值(複數)", fileName = "B_Stat_012")]
    
    public class B_Stat_012 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("主要數值")]
        private CombatStatType[] _statTypes;
        [SerializeField, Label("影響數值")]
        private CombatStatType[] _relationStat;
        [SerializeField, Label("對象")]
        private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            var key = param.Effect.Key;
            var source = param.Source;
            var target = GetController(_character, param);
            
            for (var i = 0; i < _statTypes.Length; i++)
            {
                var statType = _statTypes[i];
                var mainValue = source.Stat.GetStatItem(statType).FinalValue;
                // Each main stat is rounded separately. Two values of 15 at rate 0.1 give 2 + 2 =
                // 4 on each related stat, not round(3.0) = 3.
                var modifyValue = Mathf.RoundToInt(mainValue * _rate);
                // Example: effect key "K" with two main stats gives "K_0" and "K_1". Reordering or
                // resizing _statTypes between Init and Remove would make Remove look for different
                // keys.
                var modifyKey = $"{key}_{i}";
                
                foreach (var stat in _relationStat)
                {
                    target.Stat.GetStatItem(stat).AddModify(modifyKey, modifyValue);
                }
            }
            
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            var target = GetController(_character, param);
            var key = param.Effect.Key;
            for (var i = 0; i < _statTypes.Length; i++)
            {
                var modifyKey = $"{key}_{i}";
                foreach (var stat in _relationStat)
                {
                    target.Stat.GetStatItem(stat).RemoveModify(modifyKey);
                }
            }
            yield return null;
        }
    }
}
