/*
 * Knockback directions with Inspector labels: along the flight direction, pushed away from the
 * projectile, or pushed to both sides of its path.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public enum KnockbackDirection
    {
        [InspectorName("沿飛行方向")]
        Forward = 0,
        [InspectorName("從拋射物推開")]
        Radial = 1,
        [InspectorName("往路徑兩側推開")]
        Side = 2
    }
}
