/*
 * Suppresses the opponent's support effects while this effect lasts. Each round before actions,
 * every support effect on the target is flagged disabled and its Remove routine is run. When this
 * effect ends, Remove clears the disabled flag on each support effect the target then lists.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using System.Collections.Generic;
using Mortal.Core;

namespace Mortal.Combat
{
    [CreateAssetMenu(
      menuName = "Mortal/決鬥/狀態效果/特殊/其他/地軸鎖天關",
      fileName = "S_039")]
    public class S_039 : CombatStateEffectUnitScriptable
    {
        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            List<CombatStateEffect> supportEffects = param.Target.GetSupportEffectList();
            foreach (var item in supportEffects)
            {
                item.SetDisable(true);
                yield return item.Remove();
            }
            yield return null;
        }

        public override IEnumerator Remove(CombatStateEffectParameter param)
        {
            List<CombatStateEffect> supportEffects = param.Target.GetSupportEffectList();
            foreach (var item in supportEffects)
            {
                item.SetDisable(false);
            }
            yield return null;
        }
    }
}
