/*
 * Which targets a weapon affects: Player, All, Enemy or Friend, with Player as the default 0.
 */
namespace Mortal.Battle
{
    public enum WeaponTarget
    {
        Player = 0,
        All = 1,
        Enemy = 2,
        Friend = 3
    }
}
