/*
 * Holds a description key and stat converters whose results describe an upgrade's related values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class UpgradeRelationItem
    {
        [SerializeField]
        private string _descKey = "";

        [SerializeField]
        private UpgradeItemStatConvertData[] _statConvert;

        public object[] GetValueArray()
        {
            var list = new List<object>();
            foreach (var item in _statConvert)
            {
                // Results are boxed as object and kept in converter order.
                list.Add(item.GetResult());
            }

            return list.ToArray();
        }

        /// <summary>
        /// True if any converter result is above 0; an empty converter array gives false.
        /// </summary>
        public bool CheckValue()
        {
            var valueArray = GetValueArray();
            foreach(var item in valueArray)
            {
                if ((float)item > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public string GetDescKey()
        {
            // For a _descKey of abc this gives UpgradeItemRelationDesc/abc.
            return "UpgradeItemRelationDesc/" + _descKey;
        }
    }
}
