/*
 * Adds a level to the combined damage and effect weapon stats for general weapon stats.
 */
namespace Mortal.Battle
{
    public interface IWeaponGeneralStat : IWeaponDamageStat, IWeaponEffectStat
    {
        int Level { get; }
    }
}
