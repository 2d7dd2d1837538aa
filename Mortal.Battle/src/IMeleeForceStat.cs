/*
 * Exposes one read-only float, Force, for melee stats.
 */
namespace Mortal.Battle
{
    public interface IMeleeForceStat
    {
        float Force { get; }
    }
}
