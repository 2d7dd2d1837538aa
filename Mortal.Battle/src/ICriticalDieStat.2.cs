/*
 * Exposes one float, CriticalDieRate, and no other members to its implementers.
 */
namespace Mortal.Battle
{
    public interface ICriticalDieStat
    {
        float CriticalDieRate { get; }

    }
}
