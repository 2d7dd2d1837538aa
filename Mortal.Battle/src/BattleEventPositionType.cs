/*
 * Selects the coordinate space a battle event position is read in, each option labelled for the
 * Unity Inspector.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public enum BattleEventPositionType
    {
        [InspectorName("畫面位置")]
        Viewport = 0,
        [InspectorName("世界座標")]
        World = 1,
        [InspectorName("相對玩家")]
        RelativeToPlayer = 2
    }
}
