/*
 * Combines the general, damage and effect weapon stats and adds an attack radius.
 */
namespace Mortal.Battle
{
    public interface IBallGeneralStat : IWeaponGeneralStat, IWeaponDamageStat, IWeaponEffectStat
    {
        float AttackRadius { get; }
    }
}
