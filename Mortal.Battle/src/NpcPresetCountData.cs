/*
 * Asset holding one public count value for NPC spawning presets.
 */
using UnityEngine;

namespace Mortal.Battle {
    [CreateAssetMenu (menuName = "Mortal/NpcSpawner/PresetCount")]
    public class NpcPresetCountData : ScriptableObject {
        public int Count;
    }
}
