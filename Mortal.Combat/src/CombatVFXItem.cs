/*
 * Serializable settings for one combat visual effect: prefabs, position, relative flag, damage
 * count, duration and sound.
 */
namespace Mortal.Combat
{
    using System;
    using Mortal.Core;
    using UnityEngine;

    [Serializable]
    public class CombatVFXItem
    {
        public GameObject Prefab;
        public GameObject EnemyPrefab;
        public CombatVFXPosition Position;
        public bool Relative;
        public int DamageCount;
        public float Duration;
        public SoundData Sound;
    }
}
