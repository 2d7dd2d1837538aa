namespace Mortal.Combat
{
    /// <summary>
    /// 動作結果
    /// </summary>
    public class CombatActionResult
    {
        /// <summary>
        /// 動作名稱
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccess { get; set; }
        /// <summary>
        /// 是否攻擊到對方
        /// </summary>
        public bool IsHit { get; set; }
        /// <summary>
        /// 是否被對方攻擊到
        /// </summary>
        public bool IsGetHit { get; set; }
        /// <summary>
        /// 是否招架
        /// </summary>
        public bool IsParry { get; set;}
        /// <summary>
        /// 是否強制
        /// </summary>
        public bool IsForce { get; set; }
        /// <summary>
        /// 動作類型
        /// </summary>
        public CombatActionType Action { get; set; }
        /// <summary>
        /// 結果類型
        /// </summary>
        public CombatActionResultType ResultType { get; set; }

        /// <summary>
        /// Default is a plain result with no action, so every Is*Action check returns false.
        /// </summary>
        public CombatActionResult()
        {
            Name = "";
            IsHit = false;
            IsGetHit = false;
            IsSuccess = false;
            IsParry = false;
            IsForce = false;
            Action = CombatActionType.無動作;
            ResultType = CombatActionResultType.正常;
        }
        /// <summary>
        /// 有沒有使用絕招
        /// </summary>
        public bool IsUltimateAction()
        {
            return Action == CombatActionType.絕招1 || Action == CombatActionType.絕招2 || Action == CombatActionType.絕招3;
        }
        /// <summary>
        /// 有沒有使用捅人
        /// </summary>
        /// <returns></returns>
        public bool IsAttackAction()
        {
            return Action == CombatActionType.捅人;
        }
        /// <summary>
        /// 有沒有使用武器
        /// </summary>
        /// <returns></returns>
        public bool IsWeaponAction()
        {
            return Action == CombatActionType.暗器;
        }
        /// <summary>
        /// 有沒展開攻勢
        /// </summary>
        /// <returns></returns>
        public bool IsAnyAttackAction()
        {
            // A thrust (捅人), a hidden weapon (暗器) or any of the three ultimates counts as an
            // attack.
            return IsAttackAction() || IsWeaponAction() || IsUltimateAction();
        }
    }
}
