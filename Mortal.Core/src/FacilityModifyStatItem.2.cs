/*
 * Inspector-set pairing of a GameStat and an integer amount, which FacilityModifyItem.Execute
 * passes to AddValue with true as the second argument.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
	[System.Serializable]
	public class FacilityModifyStatItem
	{
		[SerializeField]
		private GameStat _data = null;

        [SerializeField]
		private int _value = 0;

        public GameStat Data { get { return _data; } }
        public int Value { get { return _value; } }
	}

}
