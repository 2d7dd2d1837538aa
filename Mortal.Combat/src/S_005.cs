/*
 * Grants an attack bonus and damage absorption to the source, but only when InitCheck passes on
 * three stats read from the source's data (Training, Disposition and Behaviour). Both modifiers
 * are stored under the effect's key.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
    menuName = "Mortal/決鬥/狀態效果/特殊/性格屬性觸發/君子風",
    fileName = "S_005")]
    public class S_005 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("攻擊加成")]
        private float _damageMultiplier;
        [SerializeField, Label("傷害減免")]
        private float _damageAbsort;

        public override bool InitCheck(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            int training = source.Stat.Data.Training;
            int disposition = source.Stat.Data.Disposition;
            int behaviour = source.Stat.Data.Behaviour;
            int minThrehold = 40;
            int maxThrehold = 60;
            // Each stat must fall in the half-open range from 40 up to but not including 60: 40,
            // 55 and 59 pass, while a single value of 60 or 39 fails the whole check.
            if (training >= minThrehold && training < maxThrehold &&
                    disposition >= minThrehold && disposition < maxThrehold &&
                    behaviour >= minThrehold && behaviour < maxThrehold)
            {
                return true;
            }

            return false;
        }

        public override IEnumerator Init(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            string key = param.Effect.Key;
            // Both fields are fractions turned into hundredths, so 0.15 gives 15 and 0.2 gives 20.
            int attackMod = Mathf.RoundToInt(_damageMultiplier * 100);
            source.Stat.AttackDamageAddition.AddModify(key, attackMod);

            int damageAbsortMod = Mathf.RoundToInt(_damageAbsort * 100);
            source.Stat.DamageAbsorbAddition.AddModify(key, damageAbsortMod);
            yield return null;
        }
    }
}
