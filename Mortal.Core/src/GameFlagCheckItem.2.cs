/*
 * Inspector-configured condition on one flag. Check passes the flag's current State, the fixed
 * value and the compare type to GameStatUtils.StatCompare and returns its answer unchanged.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
	[System.Serializable]
	public class GameFlagCheckItem
	{
        [SerializeField, Label("旗標名稱")]
		private FlagData _flag = null;

        [SerializeField, Label("比較方式"), AllowNesting]
		private StatCompareType _compare;

        [SerializeField, Label("比較數值"), AllowNesting]
		private int _value = 0;

        public bool Check()
        {
            return GameStatUtils.StatCompare(_flag.State, _value, _compare);
        } 
	}

}
