/*
 * Describes an area state by radius, damage and duration, set up at a world position from
 * WeaponEffectCollectionData.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public interface IAreaEffectStateStat
    {
        float AreaRadius { get; }
        int DealDamage { get; }
        float Duration { get; }
        void Setup(Vector3 position, WeaponEffectCollectionData effectStatData);
    }
}
