/*
 * Slow stats: a trigger flag, a slow effect rate and a slow duration.
 */
namespace Mortal.Battle
{
    public interface ISlowEffectStat
    {
        bool IsTriggerSlow { get; }
        float SlowEffectRate { get; }
        float SlowDuration { get; }
    }
}
