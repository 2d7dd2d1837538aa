/*
 * There is no member for 0, so an unassigned field holds an unnamed value.
 */
namespace Mortal.Core
{
    public enum DayNightType
    {
        白天 = 1,
        晚上 = 2,
    }
}
