/*
 * Matches the chosen side's current action against _typeList. It can then check whether the action
 * succeeded and, for attack actions, whether it hit. The inspector fields nest: _success shows
 * only when _checkSuccess is on. _checkHit shows only when _checkSuccess and _success are both on,
 * and _hit additionally needs _checkHit.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mortal.Combat
{
    /// <summary>
    /// 本回合動作條件
    /// </summary>
    [CreateAssetMenuAttribute(menuName = "Mortal/決鬥/事件/條件/本回合動作", fileName = "ActionType")]
    public class CombatEventConditionActionType : CombatEventCondition
    {
        [SerializeField, Label("角色")] private CombatCharacterType _character = CombatCharacterType.我方;
        [SerializeField, Label("動作類型")] private CombatActionType[] _typeList;

        [SerializeField, Label("發動判斷")] private bool _checkSuccess = true;

        private bool CheckSuccess => _checkSuccess;
        [SerializeField, Label("是否成功發動"), ShowIf(nameof(CheckSuccess))]
        private bool _success = true;

        private bool Success => _success;
        [SerializeField, Label("命中判斷"), ShowIf(EConditionOperator.And, nameof(Success), nameof(CheckSuccess))]
        private bool _checkHit = true;

        private bool CheckHit => _checkHit;
        [SerializeField, Label("攻擊是否命中"), ShowIf(EConditionOperator.And, nameof(Success), nameof(CheckSuccess), nameof(CheckHit))]
        private bool _hit = true;

        public override bool Check(CombatManager combatManager)
        {
            var actionResult = combatManager.GetActionController(_character).CurrentActionResult;
            // A missing result or an empty type list never passes.
            if (actionResult == null || _typeList.Length == 0) return false;
            foreach (var actionType in _typeList)
            {
                // Only the first list entry equal to the action decides the result.
                if (actionResult.Action != actionType) continue;
                // 選沒有成功的話就沒有檢查命中
                if (!_checkSuccess) return true;
                // With success checking on and _success false, the condition passes exactly when
                // the action failed, and hit is never looked at.
                if (!_success)
                {
                    return actionResult.IsSuccess == _success;
                }
                if (!actionResult.IsSuccess) return false;
                // 沒有檢查 或 指令不是攻擊相關指令 都回傳 true
                if (!_checkHit) return true;
                // Non-attack actions pass whatever _hit says. For example, a successful non-attack
                // action with _hit false still returns true.
                if (!CombatUtils.IsAttackAction(actionType)) return true;
                return actionResult.IsHit == _hit;
            }

            return false;
        }
    }
}
