/*
 * Converts game values into float results. StatConvertData defines the contract: GetValue reads a
 * raw integer from a source, GetResult() converts that live value, and GetResult(int) converts a
 * given value. CurveStatConvertData places the value between GetMin and GetMax with InverseLerp
 * and evaluates an AnimationCurve at that point. The rate variants multiply the value by a factor
 * instead. Concrete classes pick the source: a book's martial level, a flag state, a game stat, or
 * an upgrade item's level. StatConvertCollectionData adds up the GetResult of its members and
 * scales the total, and the inspector buttons log test conversions.
 */
namespace Mortal.Core
{
    using NaughtyAttributes;

    using UnityEngine;

    /// <summary>
    /// A curve conversion whose input is the book's current martial level over the range
    /// 0..MaxLevel. It also exposes localisation keys taken from the related stat.
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/數值/秘笈等級數值轉換")]
    public class BookLevelStatConvertData : CurveStatConvertData
    {
        public string GetNameKey()
        {
            return _relationStat.GetNameKey();
        }

        public MartialStatReference RelationStat => _relationStat;

        public string GetDisplayFormatKey()
        {
            // The display format key depends on the related stat's type. Any type other than the
            // two handled cases gives an empty string.
            switch (_relationStat.StatType)
            {
                case MartialLevelupStatType.角色數值:
                    return "MartialStatDisplay/Stat";
                case MartialLevelupStatType.天賦:
                    return "MartialStatDisplay/Talent";
                default:
                    return "";
            }
        }

        public string GetPreviewFormatKey()
        {
            // This follows the same type mapping as GetDisplayFormatKey but returns the preview
            // format keys.
            switch (_relationStat.StatType)
            {
                case MartialLevelupStatType.角色數值:
                    return "MartialStatDisplay/StatPreview";
                case MartialLevelupStatType.天賦:
                    return "MartialStatDisplay/TalentPreview";
                default:
                    return "";
            }
        }

        protected override int GetValue()
        {
            return _book.CurrentMartialLevel;
        }

        protected override int GetMin()
        {
            return 0;
        }

        protected override int GetMax()
        {
            return _book.MaxLevel;
        }

        [Label("數值來源")]
        [SerializeField]
        private Book _book;

        [Header("關聯數值")]
        [SerializeField]
        private MartialStatReference _relationStat;

        [Button("測試輸入資料")]
        private void Test()
        {
            PrintTest();
        }

        [Button("測試實際資料")]
        private void TestStat()
        {
            PrintTestStat();
        }
    }

    /// <summary>
    /// The shared curve conversion. A subclass supplies the source value and its range, and this
    /// class normalises the value and evaluates _curve.
    /// </summary>
    public abstract class CurveStatConvertData : StatConvertData
    {
        protected abstract int GetMin();

        protected abstract int GetMax();

        protected void PrintTest()
        {
            var max = GetMax();
            var min = GetMin();
            Debug.Log($"數值來源範圍：{min} ~ {max}");
            Debug.Log($"測試資料：{_testValue}");
            // PrintTest runs _testValue through the same steps as GetResult(int), so a curve can
            // be tried without live game state.
            var parameter = Mathf.InverseLerp(min, max, _testValue);
            var result = _curve.Evaluate(parameter);
            Debug.Log($"插植結果: {parameter}");
            Debug.Log($"轉換後的數值: {result}");
        }

        protected void PrintTestStat()
        {
            var value = GetValue();
            var max = GetMax();
            var min = GetMin();
            Debug.Log($"數值來源範圍：{min} ~ {max}");
            Debug.Log($"測試資料：{value}");
            var result = GetResult();
            Debug.Log($"轉換後的數值: {result}");
        }

        public override float GetResult()
        {
            var value = GetValue();
            return GetResult(value);
        }

        public override float GetResult(int value)
        {
            var max = GetMax();
            var min = GetMin();
            // Mathf.InverseLerp clamps its result to 0..1 and returns 0 when min equals max. For
            // example, with min 0 and max 10, a value of 5 gives 0.5, 15 gives 1, and -3 gives 0.
            // The curve is then evaluated at that point.
            float parameter = Mathf.InverseLerp(min, max, value);
            float result = _curve.Evaluate(parameter);
            return result;
        }

        [SerializeField]
        [Label("轉換曲線")]
        private AnimationCurve _curve;

        [SerializeField]
        [Label("測試資料")]
        private int _testValue;
    }

    /// <summary>
    /// A linear conversion whose input is a flag's State. It can optionally invert that state
    /// first.
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/數值/旗標數值轉換(轉換率)")]
    public class FlagDataRateConvertData : StatConvertData
    {
        [Label("轉換率")]
        [SerializeField]
        private float _convertRate = 1;

        [SerializeField]
        [Label("測試資料")]
        private int _testValue;

        [SerializeField]
        [Label("數值來源")]
        private FlagData _flagData;

        /// <summary>
        /// When _reverse is set, the flag value is treated as on or off and inverted before the
        /// rate is applied.
        /// </summary>
        [SerializeField]
        private bool _reverse;

        [Button("測試輸入資料")]
        private void Test()
        {
            PrintTest();
        }

        [Button("測試實際資料")]
        private void TestStat()
        {
            PrintTestStat();
        }

        protected void PrintTest()
        {
            Debug.Log($"測試資料：{_testValue}");
            // Unlike the stat-rate PrintTest, this one goes through GetResult(int), so the
            // _reverse flag is applied to the test value as well.
            float result = GetResult(_testValue);
            Debug.Log($"轉換後的數值: {result}");
        }

        protected void PrintTestStat()
        {
            var value = GetValue();
            Debug.Log($"測試資料：{value}");
            var result = GetResult();
            Debug.Log($"轉換後的數值: {result}");
        }

        protected override int GetValue()
        {
            return _flagData.State;
        }

        public override float GetResult()
        {
            return GetResult(_flagData.State);
        }

        public override float GetResult(int value)
        {
            // With _reverse set, 0 becomes 1 and any other value, negative ones included, becomes
            // 0. At rate 2, an input of 0 gives 2 and an input of 5 gives 0.
            if (_reverse)
            {
                if (value == 0)
                {
                    value++;
                }
                else
                {
                    value = 0;
                }
            }

            return value * _convertRate;
        }
    }

    /// <summary>
    /// A curve conversion over a GameStat's FinalValue, using that stat's own Min and Max as the
    /// range.
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/數值/玩家數值轉換(曲線)")]
    public class GameStatConvertData : CurveStatConvertData
    {
        protected override int GetValue()
        {
            return _statData.FinalValue;
        }

        protected override int GetMin()
        {
            return _statData.Min;
        }

        protected override int GetMax()
        {
            return _statData.Max;
        }

        [Label("數值來源")]
        [SerializeField]
        private GameStat _statData;

        [Button("測試輸入資料")]
        private void Test()
        {
            PrintTest();
        }

        [Button("測試實際資料")]
        private void TestStat()
        {
            PrintTestStat();
        }
    }

    /// <summary>
    /// Multiplies a GameStat's FinalValue by _convertRate, with no range or clamping.
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/數值/玩家數值轉換(轉換率)")]
    public class GameStatRateConvertData : StatConvertData
    {
        [Label("轉換率")]
        [SerializeField]
        private float _convertRate = 1;

        [SerializeField]
        [Label("測試資料")]
        private int _testValue;

        [SerializeField]
        [Label("數值來源")]
        private GameStat _statData;

        [Button("測試輸入資料")]
        private void Test()
        {
            PrintTest();
        }

        [Button("測試實際資料")]
        private void TestStat()
        {
            PrintTestStat();
        }

        protected void PrintTest()
        {
            Debug.Log($"測試資料：{_testValue}");
            float result = _testValue * _convertRate;
            Debug.Log($"轉換後的數值: {result}");
        }

        protected void PrintTestStat()
        {
            var value = GetValue();
            Debug.Log($"測試資料：{value}");
            var result = GetResult();
            Debug.Log($"轉換後的數值: {result}");
        }

        protected override int GetValue()
        {
            return _statData.FinalValue;
        }

        public override float GetResult()
        {
            return GetResult(_statData.FinalValue);
        }

        public override float GetResult(int value)
        {
            // The result is not clamped. For example, 40 at rate 0.5 gives 20, and a negative
            // value gives a negative result.
            return value * _convertRate;
        }
    }

    /// <summary>
    /// Combines several conversions into one number used as a group total.
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/數值/數值轉換集合")]
    public class StatConvertCollectionData : CollectionData<StatConvertData>
    {
        [Label("總和倍率")]
        [SerializeField]
        private float _totalRate = 1;

        [Button("排序")]
        private void Sort() => Resort();

        [Button("計算結果")]
        private void PrintResult()
        {
            var result = GetSummary();
            Debug.Log($"結果：{result}");
        }

        public float GetSummary()
        {
            // Each member contributes its live GetResult, and the sum is then scaled once by
            // _totalRate. For example, results 2 and 3.5 at total rate 2 give 11, and an empty
            // list gives 0.
            float result = 0;
            foreach (var item in List)
            {
                result += item.GetResult();
            }

            result *= _totalRate;
            return result;
        }
    }

    /// <summary>
    /// The base contract. GetValue is the raw source read and stays protected, while callers use
    /// either GetResult overload.
    /// </summary>
    public abstract class StatConvertData : ScriptableObject
    {
        protected abstract int GetValue();

        public abstract float GetResult();

        public abstract float GetResult(int value);
    }

    /// <summary>
    /// A curve conversion over an upgrade item's CurrentLevel, using the range 0..LevelCounts.
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/數值/升級項目數值轉換")]
    public class UpgradeItemStatConvertData : CurveStatConvertData
    {
        protected override int GetValue()
        {
            return _statData.CurrentLevel;
        }

        protected override int GetMin()
        {
            return 0;
        }

        protected override int GetMax()
        {
            return _statData.LevelCounts;
        }

        [Label("數值來源")]
        [SerializeField]
        private UpgradeItemData _statData;

        [Button("測試輸入資料")]
        private void Test()
        {
            PrintTest();
        }

        [Button("測試實際資料")]
        private void TestStat()
        {
            PrintTestStat();
        }
    }
}
