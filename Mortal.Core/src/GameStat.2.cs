/*
 * Represents one numeric stat as an asset. It has a stored value kept within min and max, an extra
 * amount gathered from stat conversion collections, and a final value that may pass max by a limit
 * bonus. SetValue and AddValue clamp the stored value and notify OnValueChanged listeners.
 * AddValue can also feed gains into a separate running-total stat.
 */
using System;
using NaughtyAttributes;
using OBB.Framework.Extensions;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/數值/單一數值")]
    public class GameStat : ScriptableObject, IGameStat
    {
        [SerializeField] [Label("備註說明")] private string _name = string.Empty;

        [SerializeField] [Label("類型")] private GameStatType _type;

        [SerializeField] [Label("屬性")] private GameStatPropertyType _property;

        [SerializeField] [Label("目前數值")] private int _value;

        [SerializeField] [Label("最小值")] private int _min;

        [SerializeField] [Label("最大值")] [MinValue(0)] private int _max = 100;

        /// <summary>
        /// Raises only the ceiling of FinalValue. SetValue and AddValue still clamp the stored
        /// value to _max.
        /// </summary>
        [SerializeField] [Label("突破極限增值")] [MinValue(0)] private int _limitAddition = 0;

        [SerializeField] [Label("預設值")] private int _default;

        /// <summary>
        /// Optional stat that accumulates the positive amounts passed to AddValue when totalAdd is
        /// true.
        /// </summary>
        [SerializeField] [Label("累加數值")] private GameStat _totalAddData;

        [SerializeField] [Label("等級狀態文字")] private string[] _levelText;

        [SerializeField] [Label("數值轉換加成")] private StatConvertCollectionData[] _statAdditionData;

        /// <summary>
        /// The arguments are old value, new value, min and max. The empty default handler lets
        /// Invoke run with no subscribers.
        /// </summary>
        public event Action<int, int, int, int> OnValueChanged = (a, b, m, s) => { };

        public GameStatType StatType => _type;

        public GameStatPropertyType PropertyType => _property;

        public string Name => _name;

        public int Min => _min;

        public int Max => _max;

        public string[] LevelText => _levelText;

        public int LevelLength => _levelText.Length;

        public int Value => _value;

        /// <summary>
        /// Example: value 90, addition 20, min 0, max 100 and limit bonus 5 give Clamp(110, 0, 105)
        /// = 105.
        /// </summary>
        public int FinalValue => Mathf.Clamp(_value + AdditionValue, _min, _max + _limitAddition);

        public int AdditionValue
        {
            get
            {
                int summary = 0;
                if (_statAdditionData != null)
                {
                    for (int i = 0; i < _statAdditionData.Length; i++)
                    {
                        // Each collection's summary is rounded on its own before it is added, so
                        // summaries of 0.4 and 0.4 add up to 0, not 1.
                        summary += Mathf.RoundToInt(_statAdditionData[i].GetSummary());
                    }
                }

                return summary;
            }
        }

        public void Reset()
        {
            _value = _default;
        }

        public void SetValue(int value)
        {
            var current = _value;

            _value = value;
            _value = Mathf.Clamp(_value, _min, _max);

            RaiseValueChangedEvent(current, _value);
        }

        public void SetMax(int max)
        {
            _max = max;
        }

        public void AddValue(int value, bool totalAdd = true)
        {
            var current = _value;

            _value += value;
            _value = Mathf.Clamp(_value, _min, _max);

            // Forwards the requested amount rather than the clamped change, and only for gains.
            // The total stat is called with totalAdd true, so it forwards to its own total in
            // turn.
            if (totalAdd == true && _totalAddData != null && value > 0)
            {
                _totalAddData.AddValue(value, true);
            }

            RaiseValueChangedEvent(current, _value);
        }

        public string ConvertToString()
        {
            return $"{_name}({_value})";
        }

        public string GetLevelText(int index)
        {
            // An index past the end gives an empty string instead of a key.
            if (index >= _levelText.Length)
            {
                return string.Empty;
            }

            return $"StatLevel/{_levelText[index]}";
        }

        public string GetLocaleKey()
        {
            string key = _type.GetStringValue();
            return $"PlayerStat/{key}";
        }

        public string GetDescKey()
        {
            string key = _type.GetStringValue();
            return $"PlayerStatDesc/{key}";
        }

        private void RaiseValueChangedEvent(int current, int newValue)
        {
            OnValueChanged.Invoke(current, newValue, _min, _max);
        }
    }
}
