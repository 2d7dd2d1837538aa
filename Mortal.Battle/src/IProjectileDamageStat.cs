/*
 * Internal projectile stat that adds AttackRadius to the damage and critical rate inherited from
 * IWeaponDamageStat.
 */
namespace Mortal.Battle
{
    internal interface IProjectileDamageStat : IWeaponDamageStat
    {
        float AttackRadius { get; }
    }
}
