/*
 * Serializable name and key pair; GameSave holds one main mission and a list of sub missions.
 */
using System;

namespace Mortal.Core
{
    /// <summary>
    /// 任務資料
    /// </summary>
    [Serializable]
    public class MissionSave
    {
        public string Name;
        public string Key;
    }
}
