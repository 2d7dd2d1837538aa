/*
 * Makes the holder probe with an opening move. This applies while the combo count is zero, or
 * while the optional _existState is on the holder. In that case the holder's attack, weapon and
 * ultimate block counts each gain one. After the result a flag counter advances, the opponent's
 * _targetState icon is punched with a sound if that state is present, and the combo count goes up
 * by one. That increment usually ends the zero-combo condition, so without _existState the blocks
 * are removed at the next round's action step.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using System.Collections.Generic;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(
      menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/試探",
      fileName = "S_042")]
    public class S_042 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("連擊數")] private int _combo = 0;
        [SerializeField] private FlagData _flagData;
        [SerializeField] private SoundData _punchSound;
        [SerializeField] private CombatStateEffectScriptable _targetState;
        [SerializeField] private CombatStateEffectScriptable _existState;

        /// <summary>
        /// Resets the flag counter to 0 when the effect starts.
        /// </summary>
        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            _flagData.State = 0;
            _flagData.State = 0;

            yield return null;
        }

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;

            // Same test as in ApplyAfterResult. Both read the combo count live, so they can
            // disagree if the count changes during the exchange.
            if (source.Stat.AttackComboCount == 0
            || (_existState != null && source.ExistEffect(_existState.Key)))
            {
                source.Stat.BlockAttackCount.AddModify(key, 1);
                source.Stat.BlockWeaponCount.AddModify(key, 1);
                source.Stat.BlockUltimateCount.AddModify(key, 1);
            }
            else
            {
                // Removing the keyed modifiers here undoes blocks added in an earlier round.
                source.Stat.BlockAttackCount.RemoveModify(key);
                source.Stat.BlockWeaponCount.RemoveModify(key);
                source.Stat.BlockUltimateCount.RemoveModify(key);
            }

            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            CombatManager combatManager = param.CombatManager;

            if (source.Stat.AttackComboCount == 0
                || (_existState != null && source.ExistEffect(_existState.Key)))
            {

                yield return param.UI.Cast();

                // GetEffect is null-checked below; when the opponent lacks the state, only the
                // flag and the combo change.
                CombatStateEffect effect = target.GetEffect(_targetState.Key);
                _flagData.State++;
                if (effect != null)
                {
                    SoundManager.Instance.PlaySound(_punchSound.Key);
                    yield return effect.UI.Punch();
                }

                source.Stat.AttackComboCount++;
                yield return source.UpdateAttackCombo();
            }

            yield return param.UI.CastFinish();
        }
    }
}
