/*
 * Two operators: AND is 0, which is also the default value, and OR is 1.
 */
namespace Mortal.Core
{
    public enum LogicOperatorType
    {
        AND = 0,        
        OR = 1,
    }
}
