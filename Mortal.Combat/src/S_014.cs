/*
 * Before each action, shifts the 刀劍 stat by _sword in the source's favour, adding it to the source
 * and subtracting it from the target. It then turns the resulting gap into parry bonuses for the
 * source. Every change is keyed by the effect's key, so Remove can undo all four together.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
  menuName = "Mortal/決鬥/狀態效果/特殊/防禦反制/劍界",
  fileName = "S_014")]
    public class S_014 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("刀劍加成率")]
        private float _sword;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            source.Stat.ModifyStat(key, CombatStatType.刀劍, _sword);
            target.Stat.ModifyStat(key, CombatStatType.刀劍, _sword * -1);
            CombatStatItem sourceStat = source.Stat.GetStatItem(CombatStatType.刀劍);
            CombatStatItem targetStat = target.Stat.GetStatItem(CombatStatType.刀劍);
            // Only a positive gap counts: source 30 against target 20 adds 10 to both parry
            // additions, while a target that is ahead gives 0.
            int diff = sourceStat.FinalValue - targetStat.FinalValue;
            diff = Mathf.Max(0, diff);
            source.Stat.AttackParryAddition.AddModify(key, diff);
            source.Stat.BlockParryAddition.AddModify(key, diff);
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            source.Stat.RemoveStat(key, CombatStatType.刀劍);
            target.Stat.RemoveStat(key, CombatStatType.刀劍);
            source.Stat.AttackParryAddition.RemoveModify(key);
            source.Stat.BlockParryAddition.RemoveModify(key);
            yield return null;
        }
    }
}
