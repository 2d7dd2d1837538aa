/*
 * Removes each listed state effect from the chosen side by key, in list order. It waits for each
 * removal to finish before starting the next.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/狀態效果/狀態/移除狀態", fileName = "C_Effect_016")]
    public class C_Effect_016 : C_Effect_Base
    {
        [SerializeField] private CombatStateEffectScriptable[] _removeEffect;
        [SerializeField] private CombatCharacterType _characterType = CombatCharacterType.我方;
        protected override IEnumerator Action(CombatStateEffectParameter param)
        {
            foreach (var effect in _removeEffect)
            {
                string key = effect.Key;
                // The controller is resolved again for every entry in the list.
                var actionController = GetController(_characterType, param);
                yield return actionController.InstantlyRemoveEffectByKey(key);
            }
        }
    }
}
