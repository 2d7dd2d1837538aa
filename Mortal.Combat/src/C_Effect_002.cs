/*
 * Adds a state effect to the acting character before its action when a set of conditions holds.
 * ApplyBeforeAction first reads the source's stamina level, stamina, combo count and health
 * percent. It exits early on the lock check, on the presence or absence of _checkEffects, and,
 * when _repeat is off, on the effect already being present. Only after that are the round cycle
 * and every threshold tested together, and a single failure means no effect.
 */
using System.Collections;
using System.Collections.Generic;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予自身狀態", fileName = "C_Effect_002")]
    public class C_Effect_002 : CombatStateEffectUnitScriptable
    {
        /// <summary>
        /// Thresholds are percentages in 0..100, and both bounds are inclusive in the final test.
        /// </summary>
        [SerializeField, Label("血量最小門檻")][Min(0)][MaxValue(100)] private float _hpPctMin;
        [SerializeField, Label("血量最大門檻")][Min(0)][MaxValue(100)] private float _hpPctMax = 100;
        /// <summary>
        /// This is compared with &gt;=, so a value of 10 passes at exactly 10 stamina.
        /// </summary>
        [SerializeField, Label("氣力大於")] private int _stamina;
        [SerializeField, Label("境界")][Min(0)][MaxValue(3)] private int _staminaLevel;
        [SerializeField, Label("連擊數")][Min(0)] private int _attackCombo;
        /// <summary>
        /// Example: 3 fires on rounds 3, 6 and 9; round 0 never fires because the round count must
        /// be above zero.
        /// </summary>
        [SerializeField, Label("回合週期")] private int _rounds = 1;
        [SerializeField, Label("可重複施放")] private bool _repeat;
        [SerializeField, Label("狀態效果")] private CombatStateEffectScriptable _effect;
        [SerializeField, Label("鎖定絕招檢查")] private bool _lockCheck;
        [SerializeField, Label("檢查附加狀態")] private bool _checkExistEffect;
        /// <summary>
        /// True requires _checkEffects to be present on the source; false requires it to be absent.
        /// </summary>
        [SerializeField, ShowIf("_checkExistEffect"), Label("檢查狀態存在")] private bool _checkIfExist;
        [SerializeField, ShowIf("_checkExistEffect")] private CombatStateEffectScriptable _checkEffects;

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            var actionController = param.Source;
            var staminaLevel = actionController.GetStaminaLevel();
            var stamina = actionController.Stat.CurrentStamina;
            var attackCombo = actionController.Stat.AttackComboCount;
            var hpPct = actionController.Stat.CurrentHealthPct;

            if (_lockCheck)
            {
                if (actionController.Stat.LockUltimateCheck)
                    yield break;
            }

            if (_checkExistEffect)
            {
                if (_checkIfExist)
                {
                    if (!actionController.ExistEffect(_checkEffects.Key))
                        yield break;
                }
                else
                {
                    if (actionController.ExistEffect(_checkEffects.Key))
                        yield break;
                }
            }

            if (!_repeat)
            {
                if (actionController.ExistEffect(_effect.Key))
                    yield break;
            }

            var rounds = param.CombatManager.CurrentRounds;
            // All conditions are joined with &&. Example: hp 40 with bounds 0..50 and round 4 with
            // cycle 2 pass, and the effect is added only if stamina, level and combo also meet
            // their minimums.
            if ((rounds > 0) && (rounds % _rounds == 0) && (hpPct >= _hpPctMin) && (hpPct <= _hpPctMax) && (stamina >= _stamina) && staminaLevel >= _staminaLevel && attackCombo >= _attackCombo)
                yield return actionController.AddStateEffect(_effect.Key);
        }
    }
}
