/*
 * Exposes one read-only float, StiffRate, for stiff effect stats.
 */
namespace Mortal.Battle
{
    public interface IStiffEffectStat
    {
        float StiffRate { get; }
    }
}
