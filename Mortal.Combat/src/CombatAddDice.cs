namespace Mortal.Combat
{
    /// <summary>
    /// 回合增加骰子
    /// </summary>
    public class CombatAddDice
    {
        /// <summary>
        /// 捅人骰子
        /// </summary>
        public int Attack { get; set; }
        /// <summary>
        /// 暗器骰子
        /// </summary>
        public int Weapon { get; set; }
        /// <summary>
        /// 絕招骰子
        /// </summary>
        public int Ultimate { get; set; }
    }
}
