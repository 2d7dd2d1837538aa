/*
 * Adds or removes one state effect on the chosen side's controller when the event fires, choosing
 * by _type. Adding calls AddStateEffect with the effect's Key and 0. Removing calls
 * InstantlyRemoveEffectByKey with that Key.
 */
using System.Collections;
using System.Collections.Generic;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，直接新增或是移除狀態
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/異常狀態", fileName = "StateEffect")]
    public class CombatEventActionStateEffect : CombatEventAction
    {
        [SerializeField, Label("角色")]
        private CombatCharacterType _character = CombatCharacterType.我方;

        [SerializeField, Label("類型")]
        private EffectType _type = EffectType.新增;

        [SerializeField, Label("狀態物件")]
        private CombatStateEffectScriptable _effect;

        public override IEnumerator Action(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            // A value outside the two enum members matches no case and does nothing besides the
            // final yield.
            switch (_type)
            {
                case EffectType.新增:
                    yield return controller.AddStateEffect(_effect.Key, 0);
                    break;
                case EffectType.移除:
                    yield return controller.InstantlyRemoveEffectByKey(_effect.Key, true);
                    break;
            }
            
            yield return null;
        }
        
        /// <summary>
        /// Members start at 1, so a field holding 0 matches neither case.
        /// </summary>
        private enum EffectType
        {
            新增 = 1,
            移除 = 2
        }
    }
}
