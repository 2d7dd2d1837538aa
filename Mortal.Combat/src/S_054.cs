/*
 * When the effect starts, adds one flat bonus, derived from the flag's State and the source's
 * BaseBonus, to each of the source's six combat stats under the effect key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/數值/平衡機制/繼承數值平衡", fileName = "S_054")]
    public class S_054 : CombatStateEffectUnitScriptable
    {
        [SerializeField] private Core.FlagData _flagData;

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;

            CombatActionController target = param.Target;
            CombatActionController source = param.Source;
            CombatStatController statController = source.Stat;
            CombatStatBalanceData balanceData = source.Stat.Data.StatBalanceData;
            // The cast to float keeps the division by 6 fractional. Example: State 3 and BaseBonus
            // 20 give 3/6 × 20 = 10, where integer division would give 0.
            int addValue = Mathf.RoundToInt((float)_flagData.State / 6 * balanceData.BaseBonus);
            UnityEngine.Debug.Log($"繼承數值平衡：{addValue}");
            statController.GetStatItem(CombatStatType.體力).AddModify(key, addValue);
            statController.GetStatItem(CombatStatType.內力).AddModify(key, addValue);
            statController.GetStatItem(CombatStatType.輕功).AddModify(key, addValue);
            statController.GetStatItem(CombatStatType.刀劍).AddModify(key, addValue);
            statController.GetStatItem(CombatStatType.拳掌).AddModify(key, addValue);
            statController.GetStatItem(CombatStatType.暗器).AddModify(key, addValue);
            yield return null;
        }
    }
}
