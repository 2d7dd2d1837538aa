/*
 * Builds the holder's combo faster and turns a high combo into a finishing strike that ends the
 * effect. Each landed attack adds a random 1 to _combo to the combo count. Once the count exceeds
 * _comboAttack, the holder makes one extra dice strike and the effect removes itself by key.
 * Remove empties all of the holder's current stamina whenever it runs.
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
      menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/太白仙跡",
      fileName = "S_037")]
    public class S_037 : CombatStateEffectUnitScriptable
    {
        [SerializeField] private CombatVFXItem _vfxItem;
        [SerializeField, Label("額外最大連擊數")] private int _combo = 3;
        [SerializeField, Label("額外傷害連擊門檻")] private int _comboAttack = 10;
        [SerializeField, Label("傷害")] private DiceStatItem _diceStat;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionResult result = source.CurrentActionResult;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;

            if (result.IsAttackAction() && result.IsHit)
            {
                // Integer Random.Range excludes its upper bound, so the +1 lets the roll reach
                // _combo: with 3 the gain is 1, 2 or 3.
                int actionCombo = UnityEngine.Random.Range(1, _combo + 1);
                source.Stat.AttackComboCount += actionCombo;
                yield return source.UpdateAttackCombo();
            }

            // Checked every round, not only after a hit, so a combo pushed past the threshold from
            // elsewhere also triggers it. With the default 10 it fires from 11.
            if (source.Stat.AttackComboCount > _comboAttack)
            {
                yield return param.UI.Cast();

                bool hit = false;

                float dodge = target.GetBaseDodgeRate();
                hit = UnityEngine.Random.value <= dodge;

                DiceResult res = DiceUtils.GetDiceResult(_diceStat.Dice, _diceStat.Sides);
                int damage = (_diceStat.Base + res.Result) * -1;

                yield return HandleVfxItem(source, _vfxItem, param);
                yield return target.HandleDodgeAction(hit, 0.1f);

                if (hit)
                {
                    yield return combatManager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);
                }

                yield return param.UI.CastFinish();

                // Runs whether the strike hit or missed, so the finisher happens once per
                // application.
                yield return source.InstantlyRemoveEffectByKey(key, true);
            }
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            CombatManager combatManager = param.CombatManager;
            CombatActionController source = param.Source;

            // Negating the current stamina drains it to exactly zero: 7 becomes a change of -7.
            int stamina = source.Stat.CurrentStamina * -1;
            yield return combatManager.DisplayStamina(stamina, source);
            yield return source.ModifyStamina(stamina);
        }
    }
}
