/*
 * Spawner settings asset with a maximum count and a seconds value, both serialized. Writing the
 * properties changes the shared asset for everything that references it.
 */
using UnityEngine;

namespace Mortal.Battle {

    [CreateAssetMenu (menuName = "Mortal/Characters/NpcSpawnerData")]
    public class NpcSpawnerData : ScriptableObject {
        [SerializeField]
        private int _maxCount = 0;
        public int MaxCount { set => _maxCount = value; get { return _maxCount; } }
        [SerializeField]
        private float _spawnSeconds = 0;
        public float SpawnSeconds { set => _spawnSeconds = value; get { return _spawnSeconds; } }
    }
}
