/*
 * Trap area stats are radius, integer damage, duration and an offset, placed by Setup at a world
 * position.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public interface ITrapAreaStat
    {
        float AreaRadius { get; }
        int DealDamage { get; }
        float Duration { get; }
        float Offset { get; }
        void Setup(Vector3 position);
    }
}
