/*
 * ModifyValue sets a FlagData's State to a fixed inspector value, overwriting the old state rather
 * than adding to it.
 */
using UnityEngine;

namespace Mortal.Core
{
	[System.Serializable]
	public class FlagModifyStat
	{
		[SerializeField]
		private FlagData _data = null;

        [SerializeField]
		private int _value = 0;

		public void ModifyValue()
        {
			_data.State = _value;
        }
	}

}
