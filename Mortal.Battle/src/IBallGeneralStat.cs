/*
 * Only AttackRadius is new here, because IWeaponGeneralStat already inherits the damage and effect
 * stats listed beside it.
 */
namespace Mortal.Battle
{
    public interface IBallGeneralStat : IWeaponGeneralStat, IWeaponDamageStat, IWeaponEffectStat
    {
        float AttackRadius { get; }
    }
}
