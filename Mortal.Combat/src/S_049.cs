/*
 * Starts only when the target's Disposition is below the threshold. Before each action it rolls
 * CastRate, and on success it adds the configured state effect to the controller chosen by
 * CastType, between the Cast and CastFinish UI calls.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/特殊/性格屬性觸發/地獄使者", fileName = "S_049")]
    public class S_049 : CombatStateEffectUnitScriptable
    {
        [SerializeField]
        CombatApplyStateItem _applyState;

        /// <summary>
        /// 道德mima
        /// </summary>
        [SerializeField] int _threshold = 20;

        public override bool InitCheck(CombatStateEffectParameter param)
        {
            // Reads the Target's Disposition, not the source's, with a strict comparison: 20
            // against the default 20 does not start.
            return param.Target.Stat.Disposition < _threshold;
        }

        public override IEnumerator ApplyBeforeAction(CombatStateEffectParameter param)
        {
            CombatActionController actionController = GetController(_applyState.CastType, param);

            // A CastRate of 1 always adds the effect, since Random.value is at most 1.
            if (UnityEngine.Random.value <= _applyState.CastRate)
            {
                yield return param.UI.Cast();
                yield return actionController.AddStateEffect(_applyState.Effect.Key);
                yield return param.UI.CastFinish();
            }
        }
    }
}
