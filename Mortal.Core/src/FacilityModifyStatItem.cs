using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 設施執行屬性
    /// </summary>
    [System.Serializable]
    public class FacilityModifyStatItem
    {
        [SerializeField]
        private GameStat _data;
        /// <summary>
        /// Amount added to the stat, with AddValue's second argument true, when the facility event
        /// runs.
        /// </summary>
        [SerializeField]
        private int _value;



        /// <summary>
        /// 資料
        /// </summary>
        public GameStat Data => _data;

        /// <summary>
        /// 數值
        /// </summary>
        public int Value => _value;
    }
}
