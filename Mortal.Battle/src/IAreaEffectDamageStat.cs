/*
 * Read-only stats for area effect damage: a trigger flag, radius, damage amount, duration and the
 * AreaEffectState object it refers to.
 */
namespace Mortal.Battle
{
    public interface IAreaEffectDamageStat
    {
        bool IsTriggerAreaEffectDamage { get; }
        float AreaEffectDamageRadius { get; }
        int AreaEffectDamage { get; }
        float AreaEffectDamageDuration { get; }
        AreaEffectState AreaEffectObject { get; }
    }
}
