/*
 * Base damage stats are an integer damage and a critical rate, and other stat interfaces extend
 * them.
 */
namespace Mortal.Battle
{
    public interface IWeaponDamageStat
    {
        int Damage { get; }
        float CriticalRate { get; }
    }
}
