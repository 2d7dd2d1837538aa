/*
 * There is no member for 0, so the default value of this type is unnamed.
 */
namespace Mortal.Core
{
    public enum DayEnvironmentType
    {
        白天 = 1,
        晚上 = 2,        
    }
}
