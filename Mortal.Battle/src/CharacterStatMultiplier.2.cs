/*
 * Holds a stat's bonus and penalty fractions and combines them into a rate. Init loads the
 * defaults from stat conversion data when it is assigned, then resets the live values to those
 * defaults. SetIncrement and SetDecrement can only raise the live values, and the Reset methods
 * drop them back to the defaults. Rate is 1 + increment - decrement, floored at 0.
 */
using NaughtyAttributes;
using System;
using UnityEngine;

namespace Mortal.Battle
{
    /// <summary>
    /// 角色數值增減 by %
    /// </summary>
    [Serializable]
    public class CharacterStatMultiplier
    {
        /// <summary>
        /// 增加
        /// </summary>
        [HeaderAttribute("增加")]
        /// <summary>
        /// 數值轉換來源
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("數值轉換")]
        [AllowNesting]
        private StatConvertCollectionData _incrementConvertData;

        /// <summary>
        /// 預設值
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("預設值")]
        [AllowNesting]
        [MinValue(0)]
        private float _defaultIncrement;

        /// <summary>
        /// 增加
        /// </summary>
        [SerializeField]
        [MinValue(0)]
        private float _increment = 0;

        /// <summary>
        /// 減少
        /// </summary>
        [HeaderAttribute("減少")]
        /// <summary>
        /// 數值轉換來源
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("數值轉換")]
        [AllowNesting]
        private StatConvertCollectionData _decrementConvertData;

        /// <summary>
        /// 預設值
        /// </summary>
        [SerializeField]
        [NaughtyAttributes.Label("預設值")]
        [AllowNesting]
        [MinValue(0)]
        private float _defaultDecrement;

        /// <summary>
        /// 減少
        /// </summary>
        [SerializeField]
        [MinValue(0)]
        private float _decrement = 0;

        /// <summary>
        /// Character.DefenceRate reads this directly and adds it to the defence level without the
        /// leading 1.
        /// </summary>
        public float Increment
        {
            get
            {
                return _increment;
            }
        }

        public float Decrement
        {
            get
            {
                return _decrement;
            }
        }

        public float Rate
        {
            get
            {
                // Increment 0.3 and decrement 0.5 give 0.8. A decrement of 1.5 gives -0.2, which
                // is returned as 0.
                float newValue = (1 + _increment) - _decrement;
                return Mathf.Max(0, newValue);
            }
        }

        public void Init()
        {
            // 設定加成
            if (_incrementConvertData != null)
            {
                // The serialized default is overwritten only when a conversion source is assigned;
                // otherwise the inspector value stays.
                _defaultIncrement = _incrementConvertData.GetSummary();
            }

            // 設定減少
            if (_decrementConvertData != null)
            {
                _defaultDecrement = _decrementConvertData.GetSummary();
            }

            // Runs last, so the live values start at the new defaults.
            ResetIncrement();
            ResetDecrement();
        }

        public void SetIncrement(float increment)
        {
            // Keeps the strongest bonus. At 0.2, setting 0.1 is ignored and setting 0.5 replaces
            // it. Lowering the value requires ResetIncrement.
            if (increment > _increment)
            {
                _increment = increment;
            }
        }

        public void SetDecrement(float decrement)
        {
            // Same rule for the penalty: only larger values are kept until ResetDecrement.
            if (decrement > _decrement)
            {
                _decrement = decrement;
            }
        }

        public void ResetIncrement()
        {
            _increment = _defaultIncrement;
        }

        public void ResetDecrement()
        {
            _decrement = _defaultDecrement;
        }
    }
}
