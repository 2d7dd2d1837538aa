/*
 * A condition asset for practising a martial level: a list of compare groups that must all pass.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 武功等級練習條件
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/武功/修練條件", fileName = "LearnCondition")]
    public class MartialLearnCondition : ScriptableObject
    {
        [SerializeField, Label("數值")] private List<MartialLearnCompareGroup> _list = new List<MartialLearnCompareGroup>();

        public List<MartialLearnCompareGroup> List => _list;

        /// <summary>
        /// An empty list passes. Otherwise groups are checked in order, and the first failing group
        /// returns false without checking the rest.
        /// </summary>
        public bool Check()
        {
            if (_list.Count == 0)
                return true;

            foreach (var item in _list)
            {
                if (!item.Check())
                    return false;
            }

            return true;
        }
    }
}
