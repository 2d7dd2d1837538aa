namespace Mortal.Core
{
    /// <summary>
    /// 書籍介面
    /// </summary>
    public interface IBookItem
    {
        /// <summary>
        /// 是否已閱讀過
        /// </summary>
        bool Complete { get; }
        /// <summary>
        /// Id
        /// </summary>
        string[] PartId { get; }
        /// <summary>
        /// 完本id
        /// </summary>
        string CompleteId { get; }
        /// <summary>
        /// 是否為武學書籍
        /// </summary>
        bool IsMartial { get; }
        /// <summary>
        /// 免學門檻
        /// </summary>
        MartialType MartialType { get; }
        /// <summary>
        /// 學派
        /// </summary>
        MartialFactionType[] MartialFaction { get; }
        /// <summary>
        /// 目前武學等級
        /// </summary>
        int CurrentMartialLevel { get; }
        /// <summary>
        /// 目前武學點數
        /// </summary>
        int CurrentLevelPoints { get; }
        /// <summary>
        /// 是否為滿等級
        /// </summary>
        bool IsMaxLevel { get; }

        /// <summary>
        /// 閱讀武學書籍
        /// </summary>
        /// <param name="point">武學點數</param>
        /// <returns>是否達到下一級</returns>
        bool Learn(int point);

        /// <summary>
        /// 取得書籍武學等級資料
        /// </summary>
        /// <returns>武學等級資料</returns>
        MartialLevelData GetCurrentMartialData();
    }
}
