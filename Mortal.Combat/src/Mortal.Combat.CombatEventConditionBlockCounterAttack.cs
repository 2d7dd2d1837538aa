/*
 * Passes when the chosen side's current action is 備揍 and the opponent's current action is one of
 * _attackActionType, then filters by how that attack ended. The opponent comes from the
 * controller's TargetAction. Both sides must already have a current result.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary>
    /// 判定本回合是否是對方發動攻擊後 — 自己的備揍反擊
    /// 同回合可由多組 Action + Condition 對應不同狀況（例：被捅反擊 / 被丟暗器反擊）
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/決鬥/事件/條件/備揍反擊判斷", fileName = "BlockCounterAttack")]
    public class CombatEventConditionBlockCounterAttack : CombatEventCondition
    {
        private enum BlockResult
        {
            不判斷,
            招架成功,
            被擊中
        }

        [SerializeField, Label("角色")]
        private CombatCharacterType _character = CombatCharacterType.我方;

        [SerializeField, Label("對方攻擊指令")]
        private CombatActionType[] _attackActionType;

        [SerializeField, Label("格檔結果")]
        [Tooltip("招架成功：對方捅人被招架或暗器被迴避（絕招沒有招架判定，不算）\n需搭配「動作結束後觸發」，攻擊結算後才有結果")]
        private BlockResult _blockResult;

        public override bool Check(CombatManager combatManager)
        {
            var selfController = combatManager.GetActionController(_character);
            var targetController = selfController.TargetAction;
            // TargetAction must be set. Only the two CurrentActionResult values are checked for
            // null.
            if (selfController.CurrentActionResult == null || targetController.CurrentActionResult == null) return false;
            if (selfController.CurrentActionResult.Action != CombatActionType.備揍) return false;
            // A null list fails here. An empty list also fails, because nothing matches in the
            // loop.
            if (_attackActionType == null) return false;
            var targetResult = targetController.CurrentActionResult;
            foreach (var attackType in _attackActionType)
            {
                if (targetResult.Action != attackType) continue;
                return CheckBlockResult(targetResult);
            }
            return false;
        }

        private bool CheckBlockResult(CombatActionResult targetResult)
        {
            switch (_blockResult)
            {
                case BlockResult.招架成功:
                    // 招架成功 needs an attack or weapon action that did not hit. Other action types
                    // never count, even when they miss.
                    return (targetResult.IsAttackAction() || targetResult.IsWeaponAction()) &&
                           !targetResult.IsHit;
                case BlockResult.被擊中:
                    return targetResult.IsHit;
                // 不判斷, or any other value, accepts the matched attack whatever its outcome.
                default:
                    return true;
            }
        }
    }
}
