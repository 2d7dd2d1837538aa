/*
 * Area stiff state exposing radius and duration. Setup takes a position and an optional collection
 * of characters to exclude, which defaults to null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
    public interface IAreaStiffStateStat
    {
        float AreaRadius { get; }
        float Duration { get; }
        void Setup(Vector3 position, ICollection<Character> exclude = null);
    }
}
