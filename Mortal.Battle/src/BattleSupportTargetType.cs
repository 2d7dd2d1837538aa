/*
 * Picks whether support aims at the nearest attack target or at a set position.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public enum BattleSupportTargetType
    {
        [InspectorName("最近的攻擊目標")]
        Nearest = 0,
        [InspectorName("指定位置")]
        Position = 1
    }
}
