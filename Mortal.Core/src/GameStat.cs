/*
 * Defines a single numeric stat whose stored value stays within min and max when changed through
 * SetValue or AddValue. FinalValue adds the rounded sums of the convert data and clamps the result
 * to max plus the limit addition. AddValue can forward positive deltas to a linked total stat.
 * Every SetValue and AddValue call raises OnValueChanged with the old value, new value, min and
 * max.
 */
using UnityEngine;
using System;
using NaughtyAttributes;
using OBB.Framework.Extensions;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/數值/單一數值")]
    public class GameStat : ScriptableObject, IGameStat
    {
        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action<int, int, int, int> OnValueChanged = (a,b,m,s) => { };

        [SerializeField] [LabelAttribute("類型")] private GameStatType _type;
        [SerializeField] [LabelAttribute("屬性")] private GameStatPropertyType _property;
        [SerializeField] [LabelAttribute("備註說明")] private string _name = string.Empty;

        [SerializeField] [LabelAttribute("目前數值")] private int _value = 0;
        [SerializeField] [LabelAttribute("最小值")] private int _min = 0;
        [SerializeField] [LabelAttribute("最大值")] [NaughtyAttributes.MinValue(0)] private int _max = 100;
        [SerializeField] [LabelAttribute("突破極限增值")] [NaughtyAttributes.MinValue(0)] private int _limitAddition = 0;
        [SerializeField] [LabelAttribute("預設值")] private int _default = 0;
        [SerializeField] [LabelAttribute("累加數值")] private GameStat _totalAddData;
        [SerializeField] [LabelAttribute("等級狀態文字")] private string[] _levelText;
        [SerializeField] [LabelAttribute("數值轉換加成")] private StatConvertCollectionData[] _statAdditionData;

        public GameStatType StatType => _type;
        public GameStatPropertyType PropertyType => _property;
        public string Name => _name;
        public int Min => _min;
        public int Max => _max;
        public string[] LevelText => _levelText;
        public int LevelLength => _levelText.Length;
        public int Value => _value;
        /// <summary>
        /// Example: value 90, addition 15, max 100, limit 10 gives 105, which lies within 0 to 110.
        /// </summary>
        public int FinalValue => Mathf.Clamp(_value + AdditionValue, _min, _max + _limitAddition);

        public int AdditionValue
        {
            get
            {
                int value = 0;

                if (_statAdditionData != null)
                {
                    for (int i = 0; i < _statAdditionData.Length; i++)
                    {
                        // Each entry is rounded on its own before summing, so 0.4 + 0.4 gives 0
                        // rather than 1.
                        value += Mathf.RoundToInt(_statAdditionData[i].GetSummary());
                    }
                }

                return value;
            }
        }

        public void Reset()
        {
            // Sets the default directly, without clamping or raising the event.
            _value = _default;
        }

        public void SetValue(int value)
        {
            int current = _value;
            _value = value;
            _value = Mathf.Clamp(_value, _min, _max);
            RaiseValueChangedEvent(current, _value);
        }

        public void SetMax(int max)
        {
            // Does not re-clamp the current value or raise the event.
            _max = max;
        }

        /// <summary>
        /// 修改數值
        /// </summary>
        public void AddValue(int value, bool totalAdd = true)
        {
            int current = _value;
            _value += value;
            _value = Mathf.Clamp(_value, _min, _max);

            if (totalAdd)
            {
                // Forwards the raw positive delta, not the clamped change; e.g. value 95 with max
                // 100 and AddValue(10) stores 100 but adds 10 to the total. The total stat also
                // forwards to its own total stat.
                if (_totalAddData != null && value>0)
                {
                    _totalAddData.AddValue(value,true);
                }
            }

            RaiseValueChangedEvent(current, _value);
        }

        /// <summary>
        /// 取得與預設值的差距
        /// </summary>
        public int GetDefaultDelta()
        {
            return _value - _default;
        }

        public string ConvertToString()
        {
            return string.Format("{0}({1})", _name, _value);
        }

        public string GetLevelText(int index)
        {
            // An index past the end gives an empty string instead of a key.
            if (index >= _levelText.Length)
            {
                return string.Empty;
            }
            return "StatLevel/" + _levelText[index];
        }

        public string GetLocaleKey()
        {
            string key = _type.GetStringValue();
            return "PlayerStat/" + key;
        }

        public string GetDescKey()
        {
            string key = _type.GetStringValue();
            return "PlayerStatDesc/" + key;
        }

        private void RaiseValueChangedEvent(int current, int newValue)
        {
            OnValueChanged(current, newValue, _min, _max);
        }
    }
}
