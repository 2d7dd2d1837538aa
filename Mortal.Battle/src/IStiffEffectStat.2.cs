/*
 * Exposes one float, StiffRate, and no other members to the stats implementing it.
 */
namespace Mortal.Battle
{
    public interface IStiffEffectStat
    {
        float StiffRate { get; }
    }
}
