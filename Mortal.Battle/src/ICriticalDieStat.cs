/*
 * Exposes one read-only float, CriticalDieRate.
 */
namespace Mortal.Battle
{
    public interface ICriticalDieStat
    {
        float CriticalDieRate { get; }
    }
}
