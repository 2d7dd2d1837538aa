/*
 * Inspector-set pairing of a relationship stat with an integer amount; FacilityModifyItem.Execute
 * passes Value unchanged to the stat's AddValue.
 */
using UnityEngine;

namespace Mortal.Core
{
    /// <summary>
    /// 設施執行好感
    /// </summary>
    [System.Serializable]
    public class FacilityModifyRelationshipItem
    {
        [SerializeField]
        private RelationshipStat _data;
        [SerializeField]
        private int _value;



        /// <summary>
        /// 資料
        /// </summary>
        public RelationshipStat Data => _data;

        /// <summary>
        /// 數值
        /// </summary>
        public int Value => _value;
    }
}
