/*
 * Slow stats are a trigger flag, a slow rate and the duration of the slow.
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
