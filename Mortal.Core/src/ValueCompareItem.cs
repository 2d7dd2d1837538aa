/*
 * Compares a given input against a fixed Inspector value, with the input on the left: input op
 * _value.
 */
using System;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class ValueCompareItem
    {
        [SerializeField]
        private StatCompareType _compareOp;

        [SerializeField]
        private int _value;
        
        public bool Check(int input)
        {
            return GameStatUtils.StatCompare(input, _value, _compareOp);
        }
    }
}
