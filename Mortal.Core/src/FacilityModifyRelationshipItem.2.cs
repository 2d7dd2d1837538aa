/*
 * Inspector-set pairing of a RelationshipStat and an integer amount, which
 * FacilityModifyItem.Execute passes to AddValue with no second argument.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
	[System.Serializable]
	public class FacilityModifyRelationshipItem
	{
		[SerializeField]
		private RelationshipStat _data = null;

        [SerializeField]
		private int _value = 0;

        public RelationshipStat Data { get { return _data; } }
        public int Value { get { return _value; } }
	}

}
