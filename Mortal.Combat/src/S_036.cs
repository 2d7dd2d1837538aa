/*
 * After each round in which the holder's attack lands, adds a share (_rate) of the holder's weapon
 * poison and paralysis values to the opponent's poison and paralysis buildup.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using System.Collections.Generic;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(
      menuName = "Mortal/決鬥/狀態效果/特殊/中毒麻痺/毒功",
      fileName = "S_036")]
    public class S_036 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("毒麻累積加成")] private float _rate = 0.1f;

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;

            if (source.CurrentActionResult.IsAttackAction() && source.CurrentActionResult.IsHit)
            {
                // Rounded to the nearest integer: weapon poison 30 with rate 0.1 adds 3, while
                // weapon values of 4 or less add 0.
                int poison = Mathf.RoundToInt(
                    source.Stat.WeaponPoisonValue.FinalValue * _rate);
                int paralysis = Mathf.RoundToInt(
                    source.Stat.WeaponParalyzedValue.FinalValue * _rate);

                // Both values are applied even when one rounds to 0.
                yield return target.ModifyPoisonValue(poison);
                yield return target.ModifyParalyzedValue(paralysis);
            }
        }
    }
}
