/*
 * When the effect starts, compares the six-stat totals of target and source. If the source trails
 * by more than CatchUpThreshold, each of its six stats gains a bonus in proportion to that stat's
 * own final value. The bonus follows a curve that rises with the gap but stays below
 * CatchUpMaxBonus.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/數值/平衡機制/數值平衡", fileName = "S_053")]
    public class S_053 : CombatStateEffectUnitScriptable
    {
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;

            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatStatController statController = source.Stat;
            CombatStatBalanceData balanceData = source.Stat.Data.StatBalanceData;

            // Totals are scaled down by 100, so the threshold and K are in those units.
            float targetTotal = target.Stat.GetSixStatTotalValue() / 100f;
            float sourceTotal = source.Stat.GetSixStatTotalValue() / 100f;

            float deficit = Mathf.Max(0f, targetTotal - sourceTotal);
            // Example: target 600 and source 450 give 6 and 4.5, a deficit of 1.5. A threshold of
            // 0.5 leaves an excess of 1, K 1 gives a scale of 0.5, and a CatchUpMaxBonus of 0.4
            // gives a catchUp of 0.2.
            float excess = Mathf.Max(0f, deficit - balanceData.CatchUpThreshold);

            if (excess > 0f)
            {
                // For positive K the scale approaches but never reaches 1, so catchUp stays under
                // CatchUpMaxBonus.
                float scale = excess / (excess + balanceData.CatchUpK);
                float catchUp = balanceData.CatchUpMaxBonus * scale;

                AddStat(statController, CombatStatType.體力, key, catchUp);
                AddStat(statController, CombatStatType.內力, key, catchUp);
                AddStat(statController, CombatStatType.刀劍, key, catchUp);
                AddStat(statController, CombatStatType.暗器, key, catchUp);
                AddStat(statController, CombatStatType.拳掌, key, catchUp);
                AddStat(statController, CombatStatType.輕功, key, catchUp);
            }


            yield return null;
        }

        /// <summary>
        /// Turns the ratio into a flat modifier using the stat's current final value, for example
        /// 50 × 0.2 gives 10, and stores it under the effect key.
        /// </summary>
        void AddStat(CombatStatController controller, CombatStatType type, string key, float ratio)
        {
            CombatStatItem item = controller.GetStatItem(type);
            int value = Mathf.RoundToInt(item.FinalValue * ratio);
            item.AddModify(key, value);
            UnityEngine.Debug.Log($"數值平衡 {type.ToString()},加成：{value}");
        }
    }
}
