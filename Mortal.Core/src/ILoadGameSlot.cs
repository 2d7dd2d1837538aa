namespace Mortal.Core
{
    /// <summary>
    /// 讀取介面
    /// </summary>
    public interface ILoadGameSlot
    {
        /// <summary>
        /// 欄位
        /// </summary>
        string Slot { get; }
        /// <summary>
        /// 欄位是否為空
        /// </summary>
        bool IsEmpty { get; }
    }
}
