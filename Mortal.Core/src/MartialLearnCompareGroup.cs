/*
 * Groups martial learning conditions and passes when any of them passes, combining the results
 * with the LogicOp extension under OR.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 武學習得對比組別
    /// </summary>
    [System.Serializable]
    public class MartialLearnCompareGroup
    {
        /// <summary>
        /// Inspector note only; no code here reads it.
        /// </summary>
        [SerializeField]
        [Label("開發備註")]
        [AllowNesting]
        private string _devNote = "";
        [SerializeField]
        private MartialLearnCompareItem[] _itemList;



        /// <summary>
        /// 對比項目表
        /// </summary>
        public MartialLearnCompareItem[] ItemList => _itemList;



        /// <summary>
        /// 判定
        /// </summary>
        public bool Check()
        {
            // Every item is checked before combining, so all Check calls run even after one
            // returns true.
            var checkList = new bool[_itemList.Length];
            for (int i = 0; i < _itemList.Length; i++)
                checkList[i] = _itemList[i].Check();

            return checkList.LogicOp(LogicOperatorType.OR);
        }
    }
}
