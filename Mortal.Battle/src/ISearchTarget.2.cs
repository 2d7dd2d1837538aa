/*
 * Declares one Search call that returns an Entity chosen by the implementer.
 */
namespace Mortal.Battle
{
    public interface ISearchTarget
    {
        Entity Search();
    }
}
