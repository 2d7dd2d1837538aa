/*
 * Internal interface that extends weapon damage and critical rate with an attack radius for
 * projectiles.
 */
namespace Mortal.Battle
{
    internal interface IProjectileDamageStat : IWeaponDamageStat
    {
        float AttackRadius { get; }
    }
}
