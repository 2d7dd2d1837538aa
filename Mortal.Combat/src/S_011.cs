/*
 * Scales the source's attack damage for ultimate actions by the current combo, optionally adds a
 * share of a chosen stat, and can reset the combo. ApplyAfterAction writes one
 * AttackDamageAddition modifier under the effect's key, ApplyAfterResult may clear the combo, and
 * Remove drops the modifier. ApplyAfterResult is the only method here that resets the combo count.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
 menuName = "Mortal/決鬥/狀態效果/特殊/連擊系/點破雲關(連擊數影響傷害)",
 fileName = "S_011")]
    public class S_011 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害減少率")]
        private float _rate = 1;
        [SerializeField, Label("數值加成")]
        private float _statRate;
        [SerializeField]
        private CombatStatType _statType = CombatStatType.輕功;
        [SerializeField, Label("清除連擊")]
        private bool _clearCombo;
        [SerializeField, ShowIf("_clearCombo"), Label("超過連擊門檻"), Min(0)]
        private int _comboThrshold;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            int combo = source.Stat.AttackComboCount;
            // Only ultimate actions get the modifier; any other action clears it.
            if (!source.CurrentActionResult.IsUltimateAction())
            {
                source.Stat.AttackDamageAddition.RemoveModify(key);
                yield break;
            }
            // The modifier is minus (1 - combo × rate) in hundredths: combo 3 at 0.1 gives -70,
            // combo 10 gives 0, and combo 12 turns positive at 20.
            int damageMod = Mathf.RoundToInt((1 - (combo * _rate)) * 100) * -1;
            int statMod = 0;
            if (_statRate > 0)
            {
                // Adds the stat's final value times _statRate, so 50 at 0.2 adds 10; a rate of 0
                // or less skips this step.
                statMod = Mathf.RoundToInt(
                    source.Stat.GetStatItem(_statType).FinalValue * _statRate);
            }
            int finalMod = damageMod + statMod;
            source.Stat.AttackDamageAddition.AddModify(key, finalMod);

            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            int combo = source.Stat.AttackComboCount;
            if (!source.CurrentActionResult.IsUltimateAction()) yield break;
            // With _clearCombo set and a threshold of 0, any ultimate clears the combo.
            if (_clearCombo && combo >= _comboThrshold)
            {
                source.Stat.AttackComboCount = 0;
                yield return source.UpdateAttackCombo();
            }
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            param.Source.Stat.AttackDamageAddition.RemoveModify(key);
            yield return null;
        }
    }
}
