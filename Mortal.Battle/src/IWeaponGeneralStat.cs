/*
 * Adds a weapon Level to the damage and effect stat contracts it inherits.
 */
namespace Mortal.Battle
{
    public interface IWeaponGeneralStat : IWeaponDamageStat, IWeaponEffectStat
    {
        int Level { get; }
    }
}
