/*
 * Applies inspector-defined changes to game stats, relationships and flags in one call to Execute.
 * With a positive random count, each of the three arrays is shuffled and cut to that many entries
 * on its own. Otherwise every entry of every array is applied. Stats get AddValue with true as the
 * second argument, relationships get AddValue with only the amount, and flags have the amount
 * added to State.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
	[System.Serializable]
	public class FacilityModifyItem
	{
		/// <summary>
		/// Zero or less applies everything. A positive count picks that many entries from each
		/// array separately, not that many in total.
		/// </summary>
		[SerializeField, Label("隨機取數量")]
		private int _randomCount = 0;

        [SerializeField]
		private FacilityModifyStatItem[] _stat = null;

        [SerializeField]
		private FacilityModifyRelationshipItem[] _relationship = null;

		
		[SerializeField]
		private FacilityModifyFlagItem[] _flag = null;

        public FacilityModifyStatItem[] Stat { get { return _stat; } }
        public FacilityModifyRelationshipItem[] Relationship { get { return _relationship; } }
        public FacilityModifyFlagItem[] Flag { get { return _flag; } }

		public void Execute()
		{
			if(_randomCount > 0)
            {
                // Ordering by a fresh Guid per element shuffles the array. Take returns the whole
                // list when it is shorter than the count. For example, a count of 2 with 5 stats,
                // 3 relationships and 1 flag applies 2, 2 and 1 entries.
                var statList = _stat.OrderBy(x => System.Guid.NewGuid()).ToList().Take(_randomCount);
                var relationshipList = _relationship.OrderBy(x => System.Guid.NewGuid()).ToList().Take(_randomCount);
                var flagList = _flag.OrderBy(x => System.Guid.NewGuid()).ToList().Take(_randomCount);

                foreach(var item in statList)
                {
                    item.Data.AddValue(item.Value, true);
                }

                foreach(var item in relationshipList)
                {
                    item.Data.AddValue(item.Value);
                }

                foreach(var item in flagList)
                {
                    // Flags are incremented by the value, not overwritten as in FlagModifyStat.
                    item.Data.State += item.Value;
                }
            }
            else
            {
                foreach(var item in _stat)
                {
                    item.Data.AddValue(item.Value, true);
                }

                foreach(var item in _relationship)
                {
                    item.Data.AddValue(item.Value);
                }

                
                foreach(var item in _flag)
                {
                    item.Data.State += item.Value;
                }
            }
		}
	}

}
