/*
 * After a result, rolls a dodge check and returns early if the target is at minimum health.
 * Otherwise it shows a cast with VFX, deals dice damage and paralysis build-up on a hit, and then
 * strips the target's first support effect. Damage is the configured base plus a dice roll,
 * negated so that ModifyHealth lowers health.
 */
using Mortal.Core;
using NaughtyAttributes;
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/其他/金錢標", fileName = "S_017")]
    public class S_017 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("發動機率"), MinValue(0), MaxValue(1)]
        private float _rate = 1;

        [SerializeField, Label("傷害")]
        private DiceStatItem _damage;

        [SerializeField, Label("麻痺累積")]
        private int _paralyzed;

        [SerializeField, Label("特效")]
        private CombatVFXItem _vfxItem;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;

            // 閃避判定
            bool hit = false;
            float rate = target.GetBaseDodgeRate();
            // hit is true when the random value is at or below the rate from GetBaseDodgeRate, so
            // with a rate of 0.7 a value of 0.65 hits.
            hit = Random.value <= rate;

            // 檢查是否為最低血量
            if (target.Stat.IsMinHealth()){
                // Leaving here comes before Cast, so no CastFinish is owed.
                yield break;
            }

            CombatManager manager = param.CombatManager;
            float _ = manager.CurrentRounds;

            yield return param.UI.Cast();

            // 傷害計算
            DiceResult diceRandom = DiceUtils.GetDiceResult(_damage.Dice, _damage.Sides);
            // Example: a Base of 4 and a roll of 7 give -11.
            int damage = (_damage.Base + diceRandom.Result) * -1;
            int paralyzedValue = _paralyzed;

            yield return HandleVfxItem(source, _vfxItem, param);

            // The dodge animation plays whether or not the strike hits. Damage, paralysis and the
            // effect strip follow only on a hit.
            yield return target.HandleDodgeAction(hit, 0.2f);
            if (hit)
            {
                yield return manager.DisplayHealth(damage, target);
                yield return target.ModifyHealth(damage);
                yield return target.ModifyParalyzedValue(paralyzedValue);

                // 立刻移除目標的第一個援助類狀態
                CombatStateEffect effect = target.GetFirstSupportEffect();
                if (effect != null) {
                    // Only one support effect is removed per trigger. A null result means the
                    // target has none.
                    yield return target.InstantlyRemoveEffectByKey(effect.Key, true);
                }
            }

            yield return param.UI.CastFinish();
        }

    }
}
