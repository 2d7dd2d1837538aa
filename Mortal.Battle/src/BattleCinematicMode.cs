/*
 * Two-state open/close choice, shown in the inspector under localized display names.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public enum BattleCinematicMode
    {
        [InspectorName("開啟")]
        Open,
        [InspectorName("關閉")]
        Close
    }
}
