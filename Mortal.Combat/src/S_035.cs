/*
 * Keeps a formation state on its holder and strikes the opponent every round, and any debuff halts
 * both. ApplyBeforeAction adds the state from _applyItem when it is missing, or removes it at once
 * if the holder is debuffed, so a debuff present at the start of a round strips it.
 * ApplyAfterResult checks for a debuff again after the exchange. If the holder is still clear, it
 * makes one extra strike for Base plus the dice roll and logs the health change on a hit.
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
      menuName = "Mortal/決鬥/狀態效果/特殊/其他/北斗七星陣",
      fileName = "S_035")]
    public class S_035 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害")] private DiceStatItem _diceStat;
        [SerializeField, Label("數值加成")] private float _rate = 0.1f;

        [SerializeField] private CombatApplyStateItem _applyItem;
        [SerializeField] private CombatVFXItem _attackVfxItem;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatStatController stat = source.Stat;
            CombatManager combatManager = param.CombatManager;

            if (source.HasDebuffEffect())
            {
                yield return source.InstantlyRemoveEffectByKey(_applyItem.Effect.Key, true);
            }
            else if (!source.ExistEffect(_applyItem.Effect.Key))
            {
                yield return param.UI.Cast();
                yield return source.AddStateEffect(_applyItem.Effect.Key, 0);
                yield return param.UI.CastFinish();
            }
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;
            // Read after the round's action, so a debuff gained during the exchange already
            // cancels the strike.
            bool has = source.HasDebuffEffect();

            bool hit = false;

            if (!has)
            {
                var dodge = target.GetBaseDodgeRate();
                hit = UnityEngine.Random.value <= dodge;

                DiceResult result = DiceUtils.GetDiceResult(_diceStat.Dice, _diceStat.Sides);
                // Base is added before negating: Base 2 with a roll of 7 gives -9.
                int damage = (_diceStat.Base + result.Result) * -1;

                yield return param.UI.Cast();

                yield return HandleVfxItem(source, _attackVfxItem, param);
                yield return target.HandleDodgeAction(hit, 0.2f);

                if (hit)
                {
                    yield return combatManager.DisplayHealth(damage, target);
                    yield return target.ModifyHealth(damage);
                    // Logs the signed change, so the text carries the minus sign.
                    combatManager.AddGameLog(string.Format("{0}血量{1}", target.CharacterName, damage));
                }

                yield return param.UI.CastFinish();
            }
        }
    }
}
