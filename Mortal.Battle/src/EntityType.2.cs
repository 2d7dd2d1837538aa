/*
 * Tags battle entities as player, friend, enemy or neutral, numbered from zero.
 */
namespace Mortal.Battle
{
    public enum EntityType
    {
        Player = 0,
        Friend = 1,
        Enemy = 2,
        Neutral = 3,
    }
}
