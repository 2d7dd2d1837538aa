/*
 * Keeps a serializable base increment and decrement plus keyed modifier dictionaries. These are
 * summed into totals and a rate of 1 + increments − decrements, floored at zero. Init pulls
 * defaults from conversion data, resets the base values and clears the modifiers; Character and
 * CharacterMovement call it before reading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    [Serializable]
    public class CharacterStatMultiplier
    {
        [Header("增加")]
        [SerializeField]
        [NaughtyAttributes.Label("數值轉換")]
        [NaughtyAttributes.AllowNesting]
        private Core.StatConvertCollectionData _incrementConvertData;
        [SerializeField]
        [NaughtyAttributes.Label("預設值")]
        [NaughtyAttributes.MinValue(0f)]
        [NaughtyAttributes.AllowNesting]
        private float _defaultIncrement;
        [SerializeField]
        [NaughtyAttributes.MinValue(0f)]
        private float _increment;

        [Header("減少")]
        [SerializeField]
        [NaughtyAttributes.Label("數值轉換")]
        [NaughtyAttributes.AllowNesting]
        private Core.StatConvertCollectionData _decrementConvertData;
        [SerializeField]
        [NaughtyAttributes.Label("預設值")]
        [NaughtyAttributes.MinValue(0f)]
        [NaughtyAttributes.AllowNesting]
        private float _defaultDecrement;
        [SerializeField]
        [NaughtyAttributes.MinValue(0f)]
        private float _decrement;

        /// <summary>
        /// Created on first use; while null, each counts as a sum of 0.
        /// </summary>
        private Dictionary<string, float> _incrementModifiers;
        private Dictionary<string, float> _decrementModifiers;

        public float Increment { get => _increment; }
        public float Decrement { get => _decrement; }
        public float TotalIncrement { get => _increment + Sum(_incrementModifiers); }
        public float TotalDecrement { get => _decrement + Sum(_decrementModifiers); }
        public float Rate
        {
            get
            {
                // Increment 0.2 plus a 0.1 modifier, with decrement 0.5, gives 0.8; a decrement
                // larger than 1 plus the increments yields 0.
                var rate = 1f + TotalIncrement - TotalDecrement;
                return Mathf.Max(0f, rate);
            }
        }
        public float ModifierRate
        {
            get
            {
                // Counts only the keyed modifiers and leaves out the base increment and decrement.
                var rate = 1f + Sum(_incrementModifiers) - Sum(_decrementModifiers);
                return Mathf.Max(0f, rate);
            }
        }

        public void Init()
        {
            // Conversion data, when present, overwrites the inspector defaults before they are
            // applied.
            if (_incrementConvertData != null)
                _defaultIncrement = _incrementConvertData.GetSummary();
            if (_decrementConvertData != null)
                _defaultDecrement = _decrementConvertData.GetSummary();

            ResetIncrement();
            ResetDecrement();
            _incrementModifiers?.Clear();
            _decrementModifiers?.Clear();
        }

        public void AddIncrementModifier(string key, float value)
        {
            // Adding under an existing key replaces its value rather than stacking.
            _incrementModifiers ??= new Dictionary<string, float>(); _incrementModifiers[key] = value;
        }

        public void RemoveIncrementModifier(string key)
        {
            _incrementModifiers?.Remove(key);
        }

        public void AddDecrementModifier(string key, float value)
        {
            _decrementModifiers ??= new Dictionary<string, float>(); _decrementModifiers[key] = value;
        }

        public void RemoveDecrementModifier(string key)
        {
            _decrementModifiers?.Remove(key);
        }

        private static float Sum(Dictionary<string, float> modifiers)
        {
            if (modifiers == null) return 0f;
            var sum = 0f;
            foreach (var value in modifiers.Values)
            {
                sum += value;
            }
            return sum;
        }

        public void SetIncrement(float increment)
        {
            // Only raises the base value; a lower value is ignored until ResetIncrement.
            if (increment > _increment)
                _increment = increment;
        }

        public void SetDecrement(float decrement)
        {
            // Only raises the base value; a lower value is ignored until ResetDecrement.
            if (decrement > _decrement)
                _decrement = decrement;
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
