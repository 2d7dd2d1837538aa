/*
 * Day/night filter; 不限 = 0 has no DayNightType counterpart.
 */
namespace Mortal.Core
{
    public enum DayNightCheckType
    {
        不限 = 0,
        白天 = DayNightType.白天,
        晚上 = DayNightType.晚上,
    }
}
