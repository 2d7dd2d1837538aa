/*
 * Exposes a trigger flag, outer and inner radii, an integer damage and an effect rate.
 */
namespace Mortal.Battle
{
    public interface IExpendEffectStat
    {
        bool IsTriggerExpendEffect { get; }
        float ExpendOuterRadius { get; }
        float ExpandInnerRadius { get; }
        int ExpandDamage { get; }
        float ExpandEffectRate { get; }
    }
}
