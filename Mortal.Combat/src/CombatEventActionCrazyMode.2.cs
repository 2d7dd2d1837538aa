/*
 * Event action that sets the chosen side's controller to the configured CrazyMode value, then
 * yields one frame so it fits into the same coroutine sequence as the other event actions.
 */
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/動作/自動模式", fileName = "CrazyMode")]
    public class CombatEventActionCrazyMode : CombatEventAction
    {
        [SerializeField, Label("角色")]
        private CombatCharacterType _character = CombatCharacterType.我方;

        [SerializeField, Label("類型")]
        private CombatCrazyMode _mode;

        public override IEnumerator Action(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            controller.Stat.CrazyMode = _mode;
            yield return null;
        }
    }
}
