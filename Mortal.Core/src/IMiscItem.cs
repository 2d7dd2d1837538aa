namespace Mortal.Core
{
    /// <summary>
    /// 雜物介面(雜物:為其他子類別共通的部份)
    /// </summary>
    public interface IMiscItem
    {
        /// <summary>
        /// 使用此物品所增減的角色數據
        /// </summary>
        PlayerMissionStat[] ApplyMissionStat { get; }
    }
}
