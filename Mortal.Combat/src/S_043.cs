/*
 * Scales the holder's six combat stats by comparing its stamina with the opponent's. Before the
 * action, a holder with more current stamina gains _rate of each stat's final value, a holder with
 * less loses the same share, and equal stamina changes nothing. After the result, all six
 * modifiers are removed by the effect's key, so the shift lasts one exchange and is worked out
 * again from stamina each round.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using System.Collections.Generic;

namespace Mortal.Combat
{
    [CreateAssetMenu(
          menuName = "Mortal/決鬥/狀態效果/增益/欺善怕惡",
          fileName = "S_043")]
    public class S_043 : CombatStateEffectUnitScriptable
    {
        [Label("加成率"),SerializeField] private float _rate = 0.1f;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;

            CombatStatController sourceStat = source.Stat;
            CombatStatController targetStat = target.Stat;

            // The comparisons are strict, so a tie skips both branches and this round adds no
            // modifiers.
            if (sourceStat.CurrentStamina > targetStat.CurrentStamina)
            {
                AddModify(key, source.Stat, CombatStatType.體力, false);
                AddModify(key, source.Stat, CombatStatType.內力, false);
                AddModify(key, source.Stat, CombatStatType.刀劍, false);
                AddModify(key, source.Stat, CombatStatType.拳掌, false);
                AddModify(key, source.Stat, CombatStatType.輕功, false);
                AddModify(key, source.Stat, CombatStatType.暗器, false);
            }
            else if (sourceStat.CurrentStamina < targetStat.CurrentStamina)
            {
                AddModify(key, source.Stat, CombatStatType.體力, true);
                AddModify(key, source.Stat, CombatStatType.內力, true);
                AddModify(key, source.Stat, CombatStatType.刀劍, true);
                AddModify(key, source.Stat, CombatStatType.拳掌, true);
                AddModify(key, source.Stat, CombatStatType.輕功, true);
                AddModify(key, source.Stat, CombatStatType.暗器, true);
            }

            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;

            RemoveModify(key, source.Stat, CombatStatType.體力);
            RemoveModify(key, source.Stat, CombatStatType.內力);
            RemoveModify(key, source.Stat, CombatStatType.刀劍);
            RemoveModify(key, source.Stat, CombatStatType.拳掌);
            RemoveModify(key, source.Stat, CombatStatType.輕功);
            RemoveModify(key, source.Stat, CombatStatType.暗器);

            yield return null;
        }

        /// <summary>
        /// Adds a keyed modifier worth the rounded share of the stat's final value, signed by
        /// negative: 30 with rate 0.1 gives +3, or -3.
        /// </summary>
        private void AddModify(string key, CombatStatController stat, CombatStatType type, bool negative)
        {
            CombatStatItem item = stat.GetStatItem(type);
            int factor = negative ? -1 : 1;
            // Rounding happens before the sign is applied, so gains and losses are the same size:
            // a final value of 4 gives 0 either way.
            int val = Mathf.RoundToInt(item.FinalValue * _rate) * factor;
            item.AddModify(key, val);
        }

        private void RemoveModify(string key, CombatStatController stat, CombatStatType type)
        {
            CombatStatItem item = stat.GetStatItem(type);
            item.RemoveModify(key);
        }
    }
}
