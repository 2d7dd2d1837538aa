/*
 * Rewards dodging and a high combo with extra strikes. Before each action the holder may gain a
 * dodge bonus for the round. After the result, a missed attack by the opponent can trigger a
 * counterstrike. Separately, a chance that grows with the combo count triggers a second strike,
 * which adds a state to the opponent when it hits. The dodge bonus is removed at the end of the
 * result step and again in Remove, so it lasts a single round.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using System.Collections.Generic;
using System;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(
      menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/心劍雷神腳",
      fileName = "S_041")]
    public class S_041 : CombatStateEffectUnitScriptable
    {
        [Label("連擊數增加"),
        SerializeField] private int _addCombo = 2;
        [Label("提升迴避發動機率"),
        SerializeField] private float _addDodgeRate = 0.5f;
        [Label("迴避提升"),
        SerializeField] private int _addDodge = 50;
        [Label("迴避攻擊發動機率"),
        SerializeField] private float _dodgeAttackRate = 0.5f;
        [Label("絕招發動率連擊加成"),
        SerializeField] private float _comboAttackRate = 0.1f;

        [Label("傷害1")]
        [SerializeField] private DiceStatItem _damage_1;
        [SerializeField] private CombatVFXItem _vfxItem_1;
        [Label("傷害2")]
        [SerializeField] private DiceStatItem _damage_2;
        [SerializeField] private CombatVFXItem _vfxItem_2;
        [SerializeField] private CombatApplyStateItem _applyStateItem;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;

            // With the defaults this is a 50% chance of +50 dodge for the round.
            if (UnityEngine.Random.value <= _addDodgeRate)
            {
                source.Stat.DodgeAddition.AddModify(key, _addDodge);
            }

            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;

            int damage;
            bool hit;

            // Counters only when the opponent attacked and missed, which the dodge bonus above
            // makes more likely.
            if (target.CurrentActionResult.IsAnyAttackAction()
            && !target.CurrentActionResult.IsHit)
            {
                // A second, separate roll: with the default 0.5, about half of the opponent's
                // misses lead to a counter.
                if (UnityEngine.Random.value <= _dodgeAttackRate)
                {
                    yield return param.UI.Cast();

                    DiceResult dr = DiceUtils.GetDiceResult(_damage_1.Dice, _damage_1.Sides);
                    damage = (_damage_1.Base + dr.Result) * -1;

                    hit = false;
                    var dodge = target.GetBaseDodgeRate();
                    hit = UnityEngine.Random.value <= dodge;

                    yield return HandleVfxItem(source, _vfxItem_1, param);
                    yield return target.HandleDodgeAction(hit, 0.2f);

                    if (hit)
                    {
                        yield return combatManager.DisplayHealth(damage, target);
                        yield return target.ModifyHealth(damage);
                    }
                }
            }

            // The chance grows linearly with the combo: 3 gives 0.3, and 10 or more gives at least
            // 1, which always passes because the roll never exceeds 1.
            float val = (float)source.Stat.AttackComboCount * _comboAttackRate;

            if (UnityEngine.Random.value <= val)
            {
                yield return param.UI.Cast();

                DiceResult dr = DiceUtils.GetDiceResult(_damage_2.Dice, _damage_2.Sides);
                damage = (_damage_2.Base + dr.Result) * -1;
                hit = false;
                var dodge = target.GetBaseDodgeRate();
                hit = UnityEngine.Random.value <= dodge;

                yield return HandleVfxItem(source, _vfxItem_2, param);
                yield return target.HandleDodgeAction(hit, 0.2f);

                if (hit)
                {
                    yield return combatManager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);

                    yield return target.AddStateEffect(_applyStateItem.Effect.Key, 0);
                }
            }

            yield return param.UI.CastFinish();

            // Removed here each round so the next ApplyBeforeAction rolls for the bonus again.
            source.Stat.DodgeAddition.RemoveModify(key);
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;

            source.Stat.DodgeAddition.RemoveModify(key);
            yield return null;
        }
    }
}
