/*
 * Uses the same 1 and 2 values as DayNightType, plus 不限 as 0.
 */
namespace Mortal.Core
{
    public enum DayNightCheckType
    {
        不限 = 0,
        白天 = 1,
        晚上 = 2,
    }
}
