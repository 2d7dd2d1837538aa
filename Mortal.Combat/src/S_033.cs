/*
 * Rewards holding a defensive stance and scales with the holder's stamina level, draining the
 * opponent's stamina and possibly inflicting a state. ApplyBeforeAction stores the stamina level
 * in _currentLevel before anyone acts, so the result step judges by the level the round began
 * with, even if stamina changed during the exchange. ApplyAfterResult then checks three separate
 * tiers in turn, and more than one can fire in the same round.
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
      menuName = "Mortal/決鬥/狀態效果/特殊/防禦反制/鐵琵琶功",
      fileName = "S_033")]
    public class S_033 : CombatStateEffectUnitScriptable
    {
        [SerializeField] private CombatVFXItem _vfxItem;

        [Label("第一階段氣力傷害"),
        SerializeField] private int _level_1_stamina = 3;
        [Label("第二階段氣力傷害"),
        SerializeField] private int _level_2_stamina = 3;
        [Label("異常"),
        SerializeField] private CombatApplyStateItem _applyStateItem;

        private int _currentLevel;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            _currentLevel = source.GetStaminaLevel();
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatStatController stat = source.Stat;
            CombatManager combatManager = param.CombatManager;

            // Tier one works at any level: if the opponent attacked while the holder chose 備揍, the
            // opponent loses _level_1_stamina.
            if (target.CurrentActionResult.IsAttackAction()
                && source.CurrentActionResult.Action == CombatActionType.備揍)
            {
                int damage = _level_1_stamina * -1;
                yield return param.UI.Cast();
                yield return combatManager.DisplayStamina(damage, target);
                yield return target.ModifyStamina(damage);
            }

            // Tier two needs level 2 or more: the holder's own attack drains a further
            // _level_2_stamina. With the defaults each tier costs 3.
            if (_currentLevel >= 2 && source.CurrentActionResult.IsAnyAttackAction())
            {
                int damage = _level_2_stamina * -1;
                yield return param.UI.Cast();
                yield return combatManager.DisplayStamina(damage, target);
                yield return target.ModifyStamina(damage);
            }

            if (_currentLevel >= 3)
            {
                // && binds tighter than ||, so this reads: the holder attacked, or the opponent
                // attacked into 備揍. Either way the state also needs a roll at or below its
                // CastRate; a rate of 0.3 gives about a 30% chance.
                if ((source.CurrentActionResult.IsAnyAttackAction()
                || target.CurrentActionResult.IsAnyAttackAction()
                && source.CurrentActionResult.Action == CombatActionType.備揍)
                && (UnityEngine.Random.value <= _applyStateItem.CastRate))
                {
                    yield return target.AddStateEffect(_applyStateItem.Effect.Key, 0);
                }
            }

            yield return param.UI.CastFinish();
        }
    }
}
