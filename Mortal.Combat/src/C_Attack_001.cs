/*
 * Follows a resolved action with up to _count extra d6 strikes on the target, each gated by its
 * own _rate roll. A single hit check covers the whole sequence. Damage, poison and paralysis build
 * up across the strikes and are applied to the target together after the loop, and only if the
 * sequence hit.
 */
using Mortal.Core;
using NaughtyAttributes;
using System.Collections;

using UnityEngine;

namespace Mortal.Combat
{
    //骰子 + 蛐蛐兒內力氣血_小
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/攻擊/傷害", fileName = "C_Attack_001")]
    public class C_Attack_001 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("骰子數量"), MinValue(1)]
        private int _dice = 1;
        [SerializeField, Label("發動機率"), MinValue(0f), MaxValue(1f)]
        private float _rate = 1;
        [SerializeField, Label("發動次數"), Min(1)]
        private int _count = 1;

        [SerializeField, Label("毒素累積值")]
        private int _poisonValue;
        [SerializeField, Label("麻痺累積值")]
        private int _paralyzedValue;

        [SerializeField, Label("特效")]
        private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            var source = param.Source;
            var target = param.Target;

            // Nothing is cast when the target is already at minimum health.
            if (target.Stat.IsMinHealth())
            {
                yield break;
            }

            var combatManager = param.CombatManager;

            int count = 0;
            int totalDamage = 0;
            int totalPoisonValue = 0;
            int totalParalyzedValue = 0;

            bool hit = false;
            float dodgeRate = target.GetBaseDodgeRate();
            // One roll against GetBaseDodgeRate decides the whole sequence: a roll at or below
            // that value counts as a hit for every strike.
            hit = Random.value <= dodgeRate;

            while (count < _count)
            {
                // Skipped attempts still advance count, so _count caps the number of attempts, not
                // the number of successful strikes.
                if (target.IsDead || Random.value > _rate)
                {
                    count++;
                    continue;
                }

                yield return param.UI.Cast();

                var diceResult = DiceUtils.GetDiceResult(_dice, 6);
                // The dice Result is negated so it can be summed and passed to ModifyHealth as a
                // change. For example, with _count 3 and results 7, 4 and 9, totalDamage reaches
                // -20 and is shown and applied once.
                int damage = diceResult.Result * -1;
                totalDamage += damage;

                if (_poisonValue > 0)
                {
                    totalPoisonValue += _poisonValue;
                }

                if (_paralyzedValue > 0)
                {
                    totalParalyzedValue += _paralyzedValue;
                }

                if (hit)
                {
                    yield return HandleVfxItem(source, _vfxItem, param);
                    yield return target.Shake(0.1f);
                }
                else if (count == 0)
                {
                    // On a miss, only the first attempt plays the effect and the dodge. If the
                    // _rate roll skipped that attempt, count is already 1 on the next one, so no
                    // dodge is shown.
                    yield return HandleVfxItem(source, _vfxItem, param);
                    yield return target.Character.Dodge();
                }

                count++;
            }

            if (hit)
            {
                if (totalDamage != 0)
                {
                    yield return combatManager.DisplayHealth(totalDamage, target);
                    yield return target.ModifyHealth(totalDamage);
                }
                if (totalPoisonValue > 0)
                {
                    yield return target.ModifyPoisonValue(totalPoisonValue);
                }
                if (totalParalyzedValue > 0)
                {
                    yield return target.ModifyParalyzedValue(totalParalyzedValue);
                }
            }

            // This runs once after the loop, even when every attempt was skipped and Cast never
            // ran.
            yield return param.UI.CastFinish();
        }
    }
}
