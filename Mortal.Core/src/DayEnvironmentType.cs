/*
 * Day and night environment kinds, taking their values from DayNightType.
 */
namespace Mortal.Core
{
    public enum DayEnvironmentType
    {
        白天 = DayNightType.白天,
        晚上 = DayNightType.晚上,
    }
}
