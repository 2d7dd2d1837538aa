/*
 * Area state contract exposing radius, damage and duration, with a Setup that takes a position and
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
