/*
 * Exposes whether area damage triggers, plus its radius, damage, duration and the AreaEffectDamage
 * object it uses.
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
