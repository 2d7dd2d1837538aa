/*
 * Exposes whether area effect damage triggers, plus its radius, damage, duration and the
 * AreaEffectState object it uses.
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
