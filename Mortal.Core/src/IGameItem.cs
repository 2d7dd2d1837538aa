using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 道具資料介面
    /// </summary>
    public interface IGameItem
    {
        /// <summary>
        /// 道具類別
        /// </summary>
        GameItemType ItemType { get; }
        /// <summary>
        /// 道具編號
        /// </summary>
        string Id { get; }
        /// <summary>
        /// 圖片
        /// </summary>
        Sprite Image { get; }
        /// <summary>
        /// 價格
        /// </summary>
        int Cost { get; }
        /// <summary>
        /// 持有數量
        /// </summary>
        int CurrentCount { get; }
        /// <summary>
        /// 使用此物品所增減的角色數據
        /// </summary>
        PlayerMissionStat[] ApplyMissionStat { get; }
        /// <summary>
        /// 設定持有數量
        /// </summary>
        void SetCount(int count);
        /// <summary>
        /// 修正持有數量
        /// </summary>
        void AddCount(int count);
        /// <summary>
        /// 取得名稱文字
        /// </summary>
        string GetTitleKey();
        /// <summary>
        /// 取得敘述文字
        /// </summary>
        string GetDescKey();
        /// <summary>
        /// 取得名稱檔案Key
        /// </summary>
        string GetNameKey();
        /// <summary>
        /// 取得道具賣出價格
        /// </summary>
        /// <returns>sell price</returns>
        int GetSellPrice();
        /// <summary>
        /// 取得道具買入價格
        /// </summary>
        /// <returns>buy price</returns>
        int GetBuyPrice(float discount);
    }
}
