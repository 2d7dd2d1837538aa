/*
 * For one exchange in which the source uses 捅人 while the target uses 暗器, this raises the source's
 * DamagedAddition and marks its action result as forced. ApplyAfterAction sets both.
 * ApplyAfterResult clears both unconditionally, so the two hooks are expected to run in that order
 * each exchange.
 */
using NaughtyAttributes;
using System.Collections;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/其他/蠻勇", fileName = "S_016")]
    public class S_016 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("傷害加成率")]
        private float _rate;

        public override IEnumerator ApplyAfterAction(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;

            if (source.CurrentActionResult.Action == Mortal.Combat.CombatActionType.捅人
                && target.CurrentActionResult.Action == Mortal.Combat.CombatActionType.暗器)
            {
                // The rate is stored as a fraction and converted to percent points, so 0.25
                // becomes 25.
                int value = Mathf.RoundToInt(_rate * 100f);
                source.Stat.DamagedAddition.AddModify(key, value);
                source.CurrentActionResult.IsForce = true;
            }
            yield return null;
        }

        public override IEnumerator ApplyAfterResult(CombatStateEffectParameter param)
        {
            string key = param.Effect.Key;
            CombatActionController source = param.Source;

            source.Stat.DamagedAddition.RemoveModify(key);
            // This is reset to false whatever the actions were, not only when the branch above set
            // it.
            source.CurrentActionResult.IsForce = false;
            yield return null;
        }

    }
}
