/*
 * Before each action, turns the source's current poison or paralysis accumulation into a modifier
 * on stats of a chosen character. The modifier is added before the action and removed after the
 * result. Because it is recomputed every action, the bonus follows the current accumulation value.
 */
using System.Collections;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/數值/其他/自身累積值其他數值_回合", fileName = "B_Stat_008")]
    public class B_Stat_008 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// GetValue checks only for 毒藥; any other value reads paralysis.
        /// </summary>
        private enum ModifyStatType
        {
            毒藥 = 1,
            麻痺 = 2,
        }
        
        [SerializeField, Label("數值")]
        private ModifyStatType _statType = ModifyStatType.毒藥;
        [SerializeField, Label("對象")]
        private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("影響數值")]
        private CombatStatType[] _relationStat;
        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = GetController(_character, param);
            var mainValue = GetValue(_statType, source);
            // Example: a poison value of 30 at rate 0.2 adds 6 to each listed stat for this
            // action; an accumulation of 0 adds 0.
            var modifyValue = Mathf.RoundToInt(mainValue * _rate);
            var key = param.Effect.Key;
            
            foreach (var stat in _relationStat)
            {
                target.Stat.GetStatItem(stat).AddModify(key, modifyValue);
            }
            yield return null;
        }

        /// <summary>
        /// The modifier is taken off after each result, so the next ApplyBeforeAction adds a fresh
        /// one under the same key.
        /// </summary>
        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var target = GetController(_character, param);
            var key = param.Effect.Key;
            foreach (var stat in _relationStat)
            {
                target.Stat.GetStatItem(stat).RemoveModify(key);
            }
            
            yield return null;
        }

        private int GetValue(ModifyStatType type, CombatActionController action)
        {
            if (type == ModifyStatType.毒藥)
            {
                return action.Stat.Data.CurrentPoisonValue;
            }
            else
            {
                return action.Stat.Data.CurrentParalyzedValue;
            }
        }
    }
}
