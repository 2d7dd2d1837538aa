using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 語系資訊命名規則
    /// </summary>
    public interface ILocaleResolver
    {
        /// <summary>
        /// 取得目前語系
        /// </summary>
        /// <returns>當前語系</returns>
        string GetCurrentLang();

        /// <summary>
        /// 設定語系
        /// </summary>
        /// <param name="lang">語系</param>
        void SetLang(string lang);
        
        /// <summary>
        /// 根據key值取得資料
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>取得語系後資料</returns>
        string GetString(string key);
        
        /// <summary>
        /// 根據key值取得圖片
        /// </summary>
        /// <param name="key">key</param>
        /// <returns>取得語系後資料</returns>
        Sprite GetSprite(string key);

        /// <summary>
        /// 根據key值取得劇情文字
        /// </summary>
        /// <param name="key">key</param>
        string GetStoryText(string key);
    }
}
