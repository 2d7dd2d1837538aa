/*
 * Trap stats add trigger and attack radii and a lifetime to the weapon damage stats.
 */
namespace Mortal.Battle
{
    public interface ITrapGeneralStat : IWeaponDamageStat
    {
        float TriggerRadius { get; }
        float AttackRadius { get; }
        float LifeTime { get; }
    }
}
