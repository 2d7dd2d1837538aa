/*
 * Lists who a weapon targets, as player, all, enemy or friend, numbered from zero.
 */
namespace Mortal.Battle
{
    public enum WeaponTarget
    {
        Player,
        All,
        Enemy,
        Friend,
    }
}
