namespace Mortal.Battle
{
    /// <summary>
    /// Values start at 1; Timeout counts as a win, EnemyWin as a loss.
    /// </summary>
    public enum GameOverType
    {
        PlayerDie = 1,      // 玩家失敗
        FriendWin = 2,      // 隊友完成；勝利
        EnemyWin = 3,       // 敵人完成；失敗
        Timeout = 4,        // 時間結束；勝利
    }
}
