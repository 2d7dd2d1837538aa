/*
 * Names the two battle outcomes, friend win or enemy win, with Inspector labels.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public enum BattleForceResult
    {
        [InspectorName("我方勝利")]
        FriendWin = 0,
        [InspectorName("敵方勝利")]
        EnemyWin = 1
    }
}
