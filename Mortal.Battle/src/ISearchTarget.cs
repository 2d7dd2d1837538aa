/*
 * Search returns an Entity. When checkDistance is left out, callers pass positive infinity.
 */
namespace Mortal.Battle
{
    public interface ISearchTarget
    {
        Entity Search(float checkDistance = float.PositiveInfinity);
    }
}
