/*
 * Base damage stat, an integer Damage and a float CriticalRate, inherited by several stat
 * interfaces here.
 */
namespace Mortal.Battle
{
    public interface IWeaponDamageStat
    {
        int Damage { get; }
        float CriticalRate { get; }
    }
}
