/*
 * Picks one of two defences by the holder's stamina level at the action step. At level 0 the
 * holder gains flat damage absorb but pays extra stamina each time an attack hits it. At level 1
 * or more, an opponent's ultimate is met with +100 dodge; then the holder's stamina is emptied and
 * a state is put on the opponent. ApplyAfterAction stores the level and sets the modifiers, and
 * ApplyAfterResult acts on them and clears both, so each modifier lasts one exchange.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using System.Collections.Generic;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(
      menuName = "Mortal/決鬥/狀態效果/特殊/絕招觸發/敗絮功",
      fileName = "S_038")]
    public class S_038 : CombatStateEffectUnitScriptable
    {
        [Label("傷害減免"),
        SerializeField] private int _damageAbsort = 10;
        [Label("額外消耗氣力"),
        SerializeField] private int _stamina = -3;
        [SerializeField] private CombatApplyStateItem _applyStateItem;
        private int _currentLevel;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;

            _currentLevel = source.GetStaminaLevel();

            if (_currentLevel < 1)
            {
                source.Stat.DamageAbsorbAddition.AddModify(key, _damageAbsort);
            }
            else if (target.CurrentActionResult.IsUltimateAction())
            {
                // Added only when the opponent's chosen action is an ultimate, which is already
                // known at the action step.
                source.Stat.DodgeAddition.AddModify(key, 100);
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;

            // Uses the level stored at the action step, so both hooks agree on the branch within a
            // round.
            if (target.CurrentActionResult.IsAnyAttackAction()
            && target.CurrentActionResult.IsHit && _currentLevel < 1)
            {
                yield return param.UI.Cast();
                yield return combatManager.DisplayStamina(_stamina, source);
                yield return source.ModifyStamina(_stamina);
            }

            if (target.CurrentActionResult.IsUltimateAction() && _currentLevel >= 1)
            {
                yield return param.UI.Cast();

                // The holder's whole current stamina is the price of the counter: 9 becomes -9.
                int stamina = source.Stat.CurrentStamina * -1;
                yield return combatManager.DisplayStamina(stamina, source);
                yield return source.ModifyStamina(stamina);

                yield return target.AddStateEffect(_applyStateItem.Effect.Key, 0);
            }

            yield return param.UI.CastFinish();

            // Both are cleared every round because either branch of ApplyAfterAction may have
            // added one.
            source.Stat.DamageAbsorbAddition.RemoveModify(key);
            source.Stat.DodgeAddition.RemoveModify(key);
        }
    }
}
