/*
 * Selects whether a battle event range is measured relative to an actor or in world coordinates.
 * Unity stores the integer values, so keep them stable.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public enum BattleEventRangeType
    {
        /// <summary>
        /// 相對支援角色
        /// </summary>
        [InspectorName("相對支援角色")]
        RelativeToActor = 0,

        /// <summary>
        /// 世界座標
        /// </summary>
        [InspectorName("世界座標")]
        World = 1
    }
}
