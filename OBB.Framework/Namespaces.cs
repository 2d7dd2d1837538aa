// A game file imports OBB.Framework.Utility and takes nothing from it. Another assembly sees a
// namespace only through a type in it, so it holds this one.
namespace OBB.Framework.Utility
{
    internal static class UtilityNamespace { }
}
