/*
 * Holds inspector-set stat, relationship and flag changes and applies them in one Execute call.
 * With a positive random count, each of the three arrays is shuffled on its own by sorting on a
 * fresh GUID per element, and up to that many entries of each are applied; otherwise every entry
 * of every array is applied. Stat changes go through GameStat.AddValue with true as its second
 * argument, relationship changes go through RelationshipStat.AddValue, and flag changes add
 * straight onto the flag's State.
 */
using System;
using System.Linq;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 設施執行事件結構
    /// </summary>
    [System.Serializable]
    public class FacilityModifyItem
    {
        /// <summary>
        /// Zero or less means apply everything; a positive value caps each array separately, e.g. 2
        /// with five stat entries and one flag entry applies two stats and that single flag.
        /// </summary>
        [SerializeField]
        [Label("隨機取數量")]
        private int _randomCount;
        [SerializeField]
        private FacilityModifyStatItem[] _stat;
        [SerializeField]
        private FacilityModifyRelationshipItem[] _relationship;
        [SerializeField]
        private FacilityModifyFlagItem[] _flag;



        /// <summary>
        /// 角色屬性資料
        /// </summary>
        public FacilityModifyStatItem[] Stat => _stat;

        /// <summary>
        /// 關係資料
        /// </summary>
        public FacilityModifyRelationshipItem[] Relationship => _relationship;

        /// <summary>
        /// 旗標資料
        /// </summary>
        public FacilityModifyFlagItem[] Flag => _flag;

        /// <summary>
        /// 執行事件
        /// </summary>
        public void Execute()
        {
            if (_randomCount > 0)
            {
                // Ordering by a new Guid per element gives a random permutation; Take returns
                // fewer items when an array is shorter than _randomCount.
                var rndStat = _stat.OrderBy(x => Guid.NewGuid()).ToList().Take(_randomCount);
                var rndRelationship = _relationship.OrderBy(x => Guid.NewGuid()).ToList().Take(_randomCount);
                var rndFlag = _flag.OrderBy(x => Guid.NewGuid()).ToList().Take(_randomCount);

                foreach (var data in rndStat)
                    data.Data.AddValue(data.Value, true);

                foreach (var data in rndRelationship)
                    data.Data.AddValue(data.Value);

                foreach (var data in rndFlag)
                    data.Data.State += data.Value;
            }
            else
            {
                foreach (var data in _stat)
                    data.Data.AddValue(data.Value, true);

                foreach (var data in _relationship)
                    data.Data.AddValue(data.Value);

                foreach (var data in _flag)
                    data.Data.State += data.Value;
            }
        }
    }
}
