/*
 * On initialisation, grants _effect to the source character depending on which effects the checked
 * side holds. The check reads the controller chosen by _character, but the grant always goes to
 * param.Source.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/賦予自身狀態_檢查持有狀態", fileName = "C_Effect_004")]
    public class C_Effect_004 : CombatStateEffectUnitScriptable
    {
        [SerializeField, Label("檢查對象")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("持有狀態")] private CombatStateEffectScriptable[] _existEffects;
        /// <summary>
        /// When off, every listed effect must be present; when on, none of them may be present.
        /// </summary>
        [SerializeField, Label("反向邏輯")] private bool _reverseCheck;
        [SerializeField, Label("賦予狀態")] private CombatStateEffectScriptable _effect;

        public override IEnumerator ApplyInitAction(CombatStateEffectParameter param)
        {
            var only = param.Source;
            var controller = GetController(_character, param);
            if (_reverseCheck)
            {
                // With reverse logic, an empty or null list means nothing can be present, so the
                // effect is granted.
                if (_existEffects == null || _existEffects.Length == 0)
                {
                    yield return only.AddStateEffect(_effect.Key);
                    yield break;
                }
                else
                {
                    foreach (var e in _existEffects)
                    {
                        if (controller.ExistEffect(e.Key))
                            yield break;
                    }
                    yield return only.AddStateEffect(_effect.Key);
                }
            }
            else
            {
                // Without reverse logic, a null or empty list grants nothing.
                if (_existEffects == null)
                    yield break;

                if (_existEffects.Length == 0)
                    yield break;

                foreach (var e in _existEffects)
                {
                    // The first missing effect ends the coroutine, so the grant requires every
                    // entry to be present.
                    if (!controller.ExistEffect(e.Key))
                        yield break;
                }
                yield return only.AddStateEffect(_effect.Key);
            }
        }
    }
}
