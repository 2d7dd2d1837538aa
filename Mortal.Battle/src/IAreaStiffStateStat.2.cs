/*
 * Describes a stiff area by radius and duration, placed by Setup at a world position.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public interface IAreaStiffStateStat
    {
        float AreaRadius { get; }
        float Duration { get; }
        void Setup(Vector3 position);
    }
}
