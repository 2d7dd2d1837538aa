/*
 * Base day/night values 1 and 2, reused by two other enums.
 */
namespace Mortal.Core
{
    public enum DayNightType
    {
        白天 = 1,
        晚上 = 2,
    }
}
