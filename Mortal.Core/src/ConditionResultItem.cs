/*
 * Combines the boolean results of its stat comparisons with the chosen logic operator through
 * GameStatUtils.LogicOp; the developer note is not read by this code.
 */
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [System.Serializable]
    public class ConditionResultItem
    {
        [SerializeField, AllowNesting, Label("開發備註")] private string _devNote;

        [SerializeField]
        private List<StatCompareItem> _items = new List<StatCompareItem>();

        [SerializeField, AllowNesting, Label("邏輯運算")] private LogicOperatorType _logicOp;

        public bool Check()
        {
            // Each item is checked once, in list order, and an empty list passes an empty array to
            // LogicOp.
            return GameStatUtils.LogicOp(_items.Select(x => x.Check()).ToArray(), _logicOp);
        }
    }
}
