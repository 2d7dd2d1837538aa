/*
 * Tracks an in-game date as a year, a month and one of three stages per month, plus a day
 * environment that plays no part in comparisons. NextRound steps forward one stage and rolls over
 * into the next month and year, while NextMonth jumps to the first stage of the following month.
 * ConvertToRounds flattens a date to one round count, and the operators order dates by year, then
 * month, then stage.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [Serializable]
    public class GameTime
    {
        /// <summary>
        /// The MinValue and MaxValue attributes bound editing in the Unity inspector, but NextRound
        /// and NextMonth increment Year without checking this range.
        /// </summary>
        [AllowNesting]
        [Label("年")]
        [MinValue(1)]
        [MaxValue(9)]
        public int Year;

        [AllowNesting]
        [Label("月")]
        [MinValue(1)]
        [MaxValue(12)]
        public int Month;

        [AllowNesting]
        [Label("階段")]
        public MonthStageType Stage;

        [AllowNesting]
        [Label("環境")]
        public DayEnvironmentType DayEnvironment;

        public string YearText => $"System/Number_{Year}";

        public string MonthText => $"System/Month_{Month}";

        /// <summary>
        /// The key uses the stage's underlying enum number, so reordering the MonthStageType
        /// members changes which key is produced.
        /// </summary>
        public string StageText
        {
            get
            {
                int index = (int)Stage;
                return $"System/Stage_{index}";
            }
        }

        /// <summary>
        /// A new game starts at year 1, month 4, first stage; _roundsPerMonth has to match the
        /// three stages NextRound cycles through, or ConvertToRounds no longer lines up with it.
        /// </summary>
        private readonly int _firstYear = 1;
        private readonly int _firstMonth = 4;
        private readonly MonthStageType _firstStage = MonthStageType.上旬;
        private readonly int _roundsPerMonth = 3;

        public GameTime()
        {
            Year = _firstYear;
            Month = _firstMonth;
            Stage = _firstStage;

            DayEnvironment = DayEnvironmentType.白天;
        }

        /// <summary>
        /// Values are stored as given, with no range check, and the day environment is reset to
        /// daytime as in the default constructor.
        /// </summary>
        public GameTime(int year, int month, MonthStageType stage)
        {
            Year = year;
            Month = month;
            Stage = stage;

            DayEnvironment = DayEnvironmentType.白天;
        }

        public void NextRound()
        {
            bool hasChangedMonth = false;

            switch (Stage)
            {
                case MonthStageType.上旬:
                    Stage = MonthStageType.中旬;
                    break;
                case MonthStageType.中旬:
                    Stage = MonthStageType.下旬;
                    break;
                // Only the last stage wraps, setting the flag that advances the month below; a
                // Stage matching none of these cases leaves the date untouched.
                case MonthStageType.下旬:
                    Stage = MonthStageType.上旬;
                    hasChangedMonth = true;
                    break;
            }

            if (hasChangedMonth)
            {
                bool hasChangedYear = false;

                // December wraps to January and bumps the year, e.g. year 2, month 12, last stage
                // becomes year 3, month 1, first stage.
                if (Month == 12)
                {
                    Month = 1;
                    hasChangedYear = true;
                }
                else
                {
                    Month++;
                }

                if (hasChangedYear)
                {
                    Year++;
                }
            }
        }

        /// <summary>
        /// Any remaining stages of the current month are skipped, so even a call from the first
        /// stage moves a whole month forward.
        /// </summary>
        public void NextMonth()
        {
            Stage = MonthStageType.上旬;
            bool hasChangedYear = false;
            if (Month == 12)
            {
                Month = 1;
                hasChangedYear = true;
            }
            else
            {
                Month++;
            }

            if (hasChangedYear)
            {
                Year++;
            }
        }

        public int ConvertToRounds()
        {
            // Counts rounds elapsed since year 1, month 1, using the stage's enum number as the
            // offset; e.g. year 2, month 3 gives 36 + 6 plus the stage value.
            return 0 + (Year - 1) * 12 * _roundsPerMonth + (Month - 1) * _roundsPerMonth + (int)Stage;
        }

        /// <summary>
        /// Equality covers Year, Month and Stage only, matching GetHashCode, so dates that differ
        /// only in DayEnvironment are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            return obj is GameTime && (GameTime)obj == this;
        }

        public override int GetHashCode()
        {
            return (Year, Month, Stage).GetHashCode();
        }

        public static bool operator ==(GameTime time1, GameTime time2)
        {
            if (time1.Year == time2.Year && time1.Month == time2.Month && time1.Stage == time2.Stage)
            {
                return true;
            }
            return false;
        }

        public static bool operator !=(GameTime time1, GameTime time2)
        {
            return !(time1 == time2);
        }

        /// <summary>
        /// Compares year first, then month, then the stage's enum order; equal dates return false.
        /// </summary>
        public static bool operator <(GameTime time1, GameTime time2)
        {
            if (time1.Year > time2.Year)
            {
                return false;
            }
            if (time1.Year < time2.Year)
            {
                return true;
            }
            if (time1.Month > time2.Month)
            {
                return false;
            }
            if (time1.Month < time2.Month)
            {
                return true;
            }
            if (time1.Stage >= time2.Stage)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The remaining relations are built from &lt; and ==, so any change to those two carries
        /// through here.
        /// </summary>
        public static bool operator >(GameTime time1, GameTime time2)
        {
            if (time1 < time2 || time1 == time2)
            {
                return false;
            }

            return true;
        }

        public static bool operator <=(GameTime time1, GameTime time2)
        {
            if (time1 < time2 || time1 == time2)
            {
                return true;
            }

            return false;
        }

        public static bool operator >=(GameTime time1, GameTime time2)
        {
            if (time1 > time2 || time1 == time2)
            {
                return true;
            }

            return false;
        }
    }
}
