/*
 * Read-only stats for area damage: a trigger flag, radius, damage, duration and the
 * AreaEffectDamage object used.
 */
namespace Mortal.Battle
{
    public interface IAreaDamageStat
    {
        bool IsTriggerAreaDamage { get; }
        float AreaDamageRadius { get; }
        int AreaDamage { get; }
        float AreaDamageDuration { get; }
        AreaEffectDamage AreaDamageObject { get; }
    }
}
