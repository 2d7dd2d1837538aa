/*
 * Trap stats that extend damage and critical rate with a trigger radius, an attack radius and a
 * lifetime.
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
