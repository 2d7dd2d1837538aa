/*
 * Calendar position of the game as year, month and a three-stage month, plus a day environment
 * that only the constructors set. NextRound steps the stage and rolls month and year over, while
 * NextMonth jumps to the first stage of the following month. ConvertToRounds turns a date into a
 * zero-based round count, and the comparison operators order dates by year, then month, then
 * stage, ignoring DayEnvironment. YearText, MonthText and StageText build key strings from the
 * numbers.
 */
using System;
using UnityEngine;
using UnityRandom = UnityEngine.Random;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 遊戲時間
    /// </summary>
    [System.Serializable]
    public class GameTime
    {
        /// <summary>
        /// The Min/Max attributes only bound inspector input; NextRound and NextMonth increment
        /// Year with no upper limit.
        /// </summary>
        [Label("年")]
        [MinValue(1)]
        [MaxValue(9)]
        [AllowNesting]
        public int Year;
        [Label("月")]
        [MinValue(1)]
        [MaxValue(12)]
        [AllowNesting]
        public int Month;
        [Label("階段")]
        [AllowNesting]
        public MonthStageType Stage;
        [Label("環境")]
        [AllowNesting]
        public DayEnvironmentType DayEnvironment;



        /// <summary>
        /// 年分文字
        /// </summary>
        public string YearText => string.Format("System/Number_{0}", Year);

        /// <summary>
        /// 月份文字
        /// </summary>
        public string MonthText => string.Format("System/Month_{0}", Month);

        /// <summary>
        /// 階段文字
        /// </summary>
        public string StageText
        {
            // Uses the enum's integer value, so the key follows MonthStageType's numeric values,
            // not its names.
            get
            {
                var tmp = (int)Stage;
                return string.Format("System/Stage_{0}", tmp);
            }
        }

        /// <summary>
        /// 開局年分
        /// </summary>
        private readonly int _firstYear = 1;

        /// <summary>
        /// 開局月份
        /// </summary>
        private readonly int _firstMonth = 04;

        /// <summary>
        /// 開局階段
        /// </summary>
        private readonly MonthStageType _firstStage = MonthStageType.上旬;

        /// <summary>
        /// 一個月含括的回合數
        /// </summary>
        private readonly int _roundsPerMonth = 03;



        /// <summary>
        /// 建構子
        /// </summary>
        public GameTime()
        {
            // Field initializers run before this body, so the default start is year 1, month 4,
            // first stage, daytime.
            Year = _firstYear;
            Month = _firstMonth;
            Stage = _firstStage;
            DayEnvironment = DayEnvironmentType.白天;
        }

        /// <summary>
        /// 建構子
        /// </summary>
        public GameTime(int year, int month, MonthStageType stage)
        {
            // Values are stored as given with no range check; a month of 13 is kept and later
            // compared as is.
            Year = year;
            Month = month;
            Stage = stage;
            DayEnvironment = DayEnvironmentType.白天;
        }



        /// <summary>
        /// 下個回合
        /// </summary>
        public void NextRound()
        {
            // Only the last stage wraps and sets the month advance; a Stage value outside the
            // three cases leaves everything unchanged.
            bool checkTimeUp = false;
            switch (Stage)
            {
                case MonthStageType.上旬:
                    Stage = MonthStageType.中旬;
                    break;
                case MonthStageType.中旬:
                    Stage = MonthStageType.下旬;
                    break;
                case MonthStageType.下旬:
                    Stage = MonthStageType.上旬;
                    checkTimeUp = true;
                    break;
            }

            if (checkTimeUp)
            {
                bool checkEndOfYear = false;
                // December wraps to January and raises the year: year 2, month 12, last stage
                // becomes year 3, month 1, first stage.
                if (Month == 12)
                {
                    Month = 1;
                    checkEndOfYear = true;
                }
                else
                {
                    Month++;
                }

                if (checkEndOfYear)
                {
                    Year++;
                }
            }
        }

        /// <summary>
        /// 下個月
        /// </summary>
        public void NextMonth()
        {
            // Stage resets to the first stage wherever in the month it was.
            Stage = MonthStageType.上旬;

            bool checkEndOfYear = false;
            if (Month == 12)
            {
                Month = 1;
                checkEndOfYear = true;
            }
            else
            {
                Month++;
            }

            if (checkEndOfYear)
            {
                Year++;
            }
        }

        /// <summary>
        /// 回合轉換
        /// </summary>
        public int ConvertToRounds()
        {
            // Counts rounds from year 1, month 1: 12 * _roundsPerMonth per full year,
            // _roundsPerMonth per full month, plus the stage's integer value. Year 2, month 4 and
            // a stage valued 1 give 1*12*3 + 3*3 + 1 = 46.
            var start = 0;
            var countYear = Year - 1;
            var countMonth = Month - 1;
            var countStage = (int)Stage;
            var amountYear = countYear * 12 * _roundsPerMonth;
            var amountMonth = countMonth * _roundsPerMonth;
            var amountStage = countStage;
            return start + amountYear + amountMonth + amountStage;
        }



        // 等於
        public override bool Equals(object obj)
        {
            // The is-pattern requires a GameTime before delegating to operator ==, so other types
            // are never equal.
            if (obj is null) return false;
            return obj is GameTime time && time == this;
        }

        // 雜湊值
        public override int GetHashCode()
        {
            // Hashes the same three fields that == compares, so equal times hash equally;
            // DayEnvironment is left out of both.
            return (Year, Month, Stage).GetHashCode();
        }

        // 等於
        public static bool operator ==(GameTime time1, GameTime time2)
        {
            // Both operands must be non-null; a null one throws NullReferenceException, including
            // a check such as time == null.
            if (time1.Year == time2.Year && time1.Month == time2.Month && time1.Stage == time2.Stage)
                return true;
            else
                return false;
        }

        // 不等於
        public static bool operator !=(GameTime time1, GameTime time2)
        {
            return !(time1 == time2);
        }

        // 左邊小於右邊
        public static bool operator <(GameTime time1, GameTime time2)
        {
            // Lexicographic order: year decides first, then month, then stage; equal times return
            // false, e.g. year 1, month 4, first stage is less than year 1, month 4, second stage,
            // but not less than itself.
            if (time1.Year > time2.Year) return false;
            if (time1.Year < time2.Year) return true;
            if (time1.Month > time2.Month) return false;
            if (time1.Month < time2.Month) return true;
            if (time1.Stage >= time2.Stage) return false;
            return true;
        }

        // 左邊大於右邊
        public static bool operator >(GameTime time1, GameTime time2)
        {
            // Built from < and ==, so it is strict greater-than under the same year, month, stage
            // order.
            if (time1 < time2 || time1 == time2)
                return false;
            else
                return true;
        }

        // 左邊小於等於右邊
        public static bool operator <=(GameTime time1, GameTime time2)
        {
            if (time1 < time2 || time1 == time2)
                return true;
            else
                return false;
        }

        // 左邊大於等於右邊
        public static bool operator >=(GameTime time1, GameTime time2)
        {
            // Relies on >, which itself relies on < and ==, so all four orderings stay consistent.
            if (time1 > time2 || time1 == time2)
                return true;
            else
                return false;
        }
    }
}
