/*
 * Reasons a battle ends. Values start at 1, so 0 matches no reason.
 */
namespace Mortal.Battle
{
    public enum GameOverType
    {
        PlayerDie = 1,
        FriendWin = 2,
        EnemyWin = 3,
        Timeout = 4
    }
}
