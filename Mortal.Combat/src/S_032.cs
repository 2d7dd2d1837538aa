/*
 * Gives the holder a stance that changes each round with what the holder did. When it attacks, it
 * gains a damage-absorb bonus for that round. When it does not attack, it throws a free 5d6 strike
 * that can raise its combo. ApplyAfterAction picks the mode and records it in _attack, and
 * ApplyAfterResult reads that flag, so within a round the action step must run before the result
 * step. In the attacking round the keyed absorb modifier is removed again at the result step.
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
      menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/天龍地虎式",
      fileName = "S_032")]
    public class S_032 : CombatStateEffectUnitScriptable
    {
        [SerializeField] private CombatVFXItem _vfxItem;
        [SerializeField, Label("攻擊骰子")] private int _dice = 5;
        [SerializeField, Label("連擊增加")] private int _combo = 1;
        [SerializeField, Label("減傷率")] private float _absortRate = 0.2f;
        /// <summary>
        /// Starts true, so a result step that runs before any action step takes the strike branch.
        /// </summary>
        private bool _attack = true;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;

            if (source.CurrentActionResult.IsAnyAttackAction())
            {
                // Marks this round as an attacking round, which makes the result step remove the
                // absorb bonus instead of striking.
                _attack = false;
                CombatStatController stat = source.Stat;
                string key = param.Effect.Key;
                // Converts the rate to whole points: the default 0.2 gives 20.
                int value = Mathf.RoundToInt(100 * _absortRate);
                stat.DamageAbsorbAddition.AddModify(key, value);
            }
            else
            {
                _attack = true;
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatStatController stat = source.Stat;
            CombatManager combatManager = param.CombatManager;

            if (_attack)
            {
                yield return param.UI.Cast();

                bool hit = false;

                float dodge = target.GetBaseDodgeRate();
                // The hit roll succeeds when a uniform value in [0, 1] is at or below the target's
                // base dodge rate.
                hit = UnityEngine.Random.value <= dodge;

                DiceResult result = DiceUtils.GetDiceResult(_dice, 6);
                // Negated because health and stamina changes here are signed. Five six-sided dice
                // give 5 to 30, so damage runs from -5 to -30.
                int damage = result.Result * -1;

                yield return HandleVfxItem(source, _vfxItem, param);
                yield return target.HandleDodgeAction(hit, 0.1f);

                if (hit)
                {
                    yield return combatManager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);

                    // The combo grows only when the free strike lands; a dodged strike still plays
                    // its effects but adds nothing.
                    source.Stat.AttackComboCount += _combo;
                    yield return source.UpdateAttackCombo();
                }

                yield return param.UI.CastFinish();
            }
            else
            {
                stat.DamageAbsorbAddition.RemoveModify(key);
            }
            yield return null;
        }
    }
}
