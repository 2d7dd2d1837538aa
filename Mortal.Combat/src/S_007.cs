/*
 * At the start of an action, gives the source the configured state effect if its current stamina
 * is at least the target's; equal stamina counts, so 30 against 30 triggers it.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(
   menuName = "Mortal/決鬥/狀態效果/特殊/防禦反制/揍狗拳",
   fileName = "S_007")]
    public class S_007 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("狀態效果")]
        private CombatStateEffectScriptable _effect;

        public override IEnumerator ApplyInitAction(CombatStateEffectParameter param)
        {
            CombatActionController source = param.Source;
            CombatActionController target = param.Target;
            if (source.Stat.CurrentStamina >= target.Stat.CurrentStamina)
            {
                yield return source.AddStateEffect(_effect.Key);
            }

            yield return null;
        }
    }
}
