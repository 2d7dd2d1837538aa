/*
 * Knockback stats: a trigger flag, force, rate and a KnockbackDirection choosing a forward, radial
 * or side push.
 */
namespace Mortal.Battle
{
    public interface IKnockbackEffectStat
    {
        bool IsTriggerKnockback { get; }
        float KnockbackForce { get; }
        float KnockbackRate { get; }
        KnockbackDirection Direction { get; }
    }
}
