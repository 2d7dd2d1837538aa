/*
 * Exposes one float, Force, and no other members to the melee stats implementing it.
 */
namespace Mortal.Battle
{
    public interface IMeleeForceStat
    {
        float Force { get; }
    }
}
