/*
 * Removes every state effect from the chosen side's controller. It takes the key list from
 * GetEffectKeyList and yields InstantlyRemoveEffectByKey for each key in turn.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// B 觸發事件，移除所有包括支援在內的狀態
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/移除所有狀態", fileName = "RemoveAllStateEffect")]
    public class CombatEventActionRemoveAllStateEffect : CombatEventAction
    {
        [SerializeField, Label("角色")]
        private CombatCharacterType _character = CombatCharacterType.我方;

        public override IEnumerator Action(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            var keyList = controller.GetEffectKeyList();
            foreach (var key in keyList)
            {
                // Each removal is yielded before the next one starts, so removals run one after
                // another rather than together.
                yield return controller.InstantlyRemoveEffectByKey(key, true);
            }
        }
    }
}
