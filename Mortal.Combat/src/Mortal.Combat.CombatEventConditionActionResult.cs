/*
 * Passes when the chosen side's current action result has the configured result type.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// 本回合動作結果條件
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/條件/本動作判斷結果", fileName = "LastAction")]
    public class CombatEventConditionActionResult : CombatEventCondition
    {
        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("動作類型")] private CombatActionResultType _type;

        public override bool Check(CombatManager combatManager)
        {
            var controller = combatManager.GetActionController(_character);
            // A controller with no current result fails the condition instead of throwing.
            if (controller.CurrentActionResult == null) return false;
            return controller.CurrentActionResult.ResultType == _type;
        }
    }
}
