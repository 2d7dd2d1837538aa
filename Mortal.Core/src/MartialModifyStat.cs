/*
 * One change to a martial stat reference: a signed amount that can optionally be pulled toward a
 * midpoint of 50. Value computes the amount actually applied, Apply adds it through the
 * reference's AddValue, and GetSign gives sign text for the configured amount.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 武學修改結構
    /// </summary>
    [System.Serializable]
    public class MartialModifyStat
    {
        [SerializeField]
        private MartialStatReference _stat;
        [SerializeField]
        private int _value;
        [SerializeField]
        private bool _center;



        /// <summary>
        /// 是否靠近中間值
        /// </summary>
        public bool Center => _center;

        /// <summary>
        /// 實際修改數值
        /// </summary>
        public int ModifyValue => _value;

        /// <summary>
        /// 是否為武學屬性
        /// </summary>
        public bool IsMartialStat() => _stat.IsMartialStat();

        /// <summary>
        /// 數值
        /// </summary>
        public int Value
        {
            get
            {
                // Centering only applies to 角色數值 references; every other stat type uses the raw
                // amount even when _center is set.
                if (_stat.StatType == MartialLevelupStatType.角色數值 && _center == true)
                {
                    // Moves toward 50 by at most |_value| and never past it, ignoring _value's
                    // sign: current 45 with _value -10 gives +5; current 70 with _value 10 gives
                    // -10; current 50 gives 0.
                    var dis = 50 - _stat.GetValue();
                    var disAbs = Mathf.Abs(dis);
                    var valueAbs = Mathf.Abs(_value);
                    var min = Mathf.Min(disAbs, valueAbs);
                    var flag = dis >= 0 ? 1 : -1;
                    var result = min * flag;
                    return result;
                }
                else
                {
                    return _value;
                }
            }
        }

        /// <summary>
        /// 資料
        /// </summary>
        public MartialStatReference Stat => _stat;



        /// <summary>
        /// 取得資料
        /// </summary>
        public int GetValue() => _stat.GetValue();

        /// <summary>
        /// 修改數值
        /// </summary>
        public void Apply()
        {
            // Value is recomputed at call time, so a centered change depends on the stat's value
            // at that moment.
            var newValue = Value;
            _stat.AddValue(newValue);
        }

        /// <summary>
        /// 取得名稱
        /// </summary>
        public string GetNameKey() => _stat.GetNameKey();

        /// <summary>
        /// 取得正負號
        /// </summary>
        public string GetSign()
        {
            // Zero yields "-", and the sign comes from the raw _value, not from the centered Value
            // that Apply actually adds.
            if (_value <= 0)
                return "-";
            else
                return "+";
        }
    }
}
