/*
 * Boosts selected stats of one side more as that side's health drops. Before each action, a bonus
 * scaled by missing health is added under the effect key. RemoveAction strips it after the result
 * or when the effect is removed, so the bonus is recomputed from current health on every action.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/狀態效果/數值/其他/底力", fileName = "B_Stat_025")]
    public class B_Stat_025 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("對象")]
        private CombatCharacterType _character = CombatCharacterType.我方;

        [SerializeField, Label("影響數值")]
        private CombatStatType[] _relationStat;

        [SerializeField, Label("加成率")]
        private float _rate;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            var key = param.Source;
            var castTarget = GetController(_character, param);

            var health = castTarget.Stat.CurrentHealthPct;
            // The formula treats CurrentHealthPct as a value from 0 to 100. At health 30 with
            // _rate 0.5, rate is 0.7 × 0.5 = 0.35, so a FinalValue of 60 gains 21. At full health
            // the bonus is 0.
            float rate = ((100f - health) / 100f) * _rate;

            var key2 = param.Effect.Key;

            foreach (var statType in _relationStat)
            {
                var item = castTarget.Stat.GetStatItem(statType);
                int addValue = Mathf.RoundToInt(item.FinalValue * rate);
                item.AddModify(key2, addValue);
            }

            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            yield return RemoveAction(param);
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            yield return RemoveAction(param);
        }

        private IEnumerator RemoveAction(CombatStateEffectParameter param)
        {
            var castTarget = GetController(_character, param);
            var key = param.Effect.Key;

            foreach (var statType in _relationStat)
            {
                var item = castTarget.Stat.GetStatItem(statType);
                item.RemoveModify(key);
            }

            yield return null;
        }
    }
}
