/*
 * Trap area stats: radius, damage, duration and an offset, with Setup placing the area at a given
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
