/*
 * Uses the same logic as the Disposition-gated effect above. It starts only if the target's
 * Disposition is below the threshold, then before each action adds the configured state to the
 * CastType side on a CastRate roll, framed by the cast UI.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/性格屬性觸發/拷打", fileName = "S_050")]
    public class S_050 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        CombatApplyStateItem _applyState;
        /// <summary>
        /// 道德mima
        /// </summary>
        [SerializeField] int _threshold = 20;

        public override bool InitCheck(CombatStateEffectParameter param)
        {
            return param.Target.Stat.Disposition < _threshold;
        }
        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController actionController = GetController(_applyState.CastType, param);
            // Random resolves to UnityEngine.Random, because only the UnityEngine namespace brings
            // in a Random type here.
            if (Random.value <= _applyState.CastRate)
            {
                yield return param.UI.Cast();
                yield return actionController.AddStateEffect(_applyState.Effect.Key);
                yield return param.UI.CastFinish();
            }
        }
    }
}
