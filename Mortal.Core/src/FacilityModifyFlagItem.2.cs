/*
 * Inspector-set pairing of a FlagData and an integer. FacilityModifyItem.Execute adds the integer
 * to the flag's State rather than replacing it.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [System.Serializable]
	public class FacilityModifyFlagItem
	{
		[SerializeField]
		private FlagData _data = null;

        [SerializeField]
		private int _value = 0;

        public FlagData Data { get { return _data; } }
        public int Value { get { return _value; } }
	}

}
