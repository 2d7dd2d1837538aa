/*
 * Single-key story record, listed in both GameSave and LegendSave.
 */
using System;

namespace Mortal.Core
{
    /// <summary>
    /// 故事資料
    /// </summary>
    [Serializable]
    public class StorySave
    {
        public string Key;
    }
}
