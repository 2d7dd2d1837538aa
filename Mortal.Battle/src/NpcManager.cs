/*
 * Coordinates three NPC spawners, one per team, behind a scene-wide singleton. Setup wires in the
 * spawners and subscribes to their count-change events. After that, CreateNpc does the initial
 * spawn, while SpawnReinforcement and GetCurrentCount route a team value to the matching spawner.
 * The count handlers add one NPC to a team when its count has not dropped below that spawner's
 * point count. OnDestroy removes the subscriptions that Setup added.
 */
using UnityEngine;

namespace Mortal.Battle
{
    public class NpcManager : MonoBehaviour
    {
        /// <summary>
        /// Awake sets this unconditionally, so the last NpcManager to wake becomes the instance.
        /// </summary>
        public static NpcManager Instance { get; private set; }
        [SerializeField]
        private NpcSpawner _friendSpawner;
        [SerializeField]
        private NpcSpawner _enemySpawner;
        [SerializeField]
        private NpcSpawner _neutralSpawner;

        /// <summary>
        /// When this is set, the count handlers return before spawning, which turns off automatic
        /// respawns.
        /// </summary>
        [SerializeField, Tooltip("偵錯")]
        private bool _debug;

        private void Awake()
        {
            Instance = this;
        }


        private void OnDestroy()
        {
            _friendSpawner.OnCountChanged -= HandleFriendCountChanged;
            _enemySpawner.OnCountChanged -= HandleEnemyCountChanged;
            _neutralSpawner.OnCountChanged -= HandleNeutralCountChanged;
        }

        /// <summary>
        /// Replaces any spawners assigned in the inspector. This must run before CreateNpc or any
        /// count event, because the handlers are subscribed only here.
        /// </summary>
        public void Setup(NpcSpawner friend, NpcSpawner enemy, NpcSpawner neutral)
        {
            _friendSpawner = friend;
            _enemySpawner = enemy;
            _neutralSpawner = neutral;

            _friendSpawner.OnCountChanged += HandleFriendCountChanged;
            _enemySpawner.OnCountChanged += HandleEnemyCountChanged;
            _neutralSpawner.OnCountChanged += HandleNeutralCountChanged;
        }

        public void CreateNpc()
        {
            // Each spawner is asked for as many NPCs as its own CurrentCount reports.
            _friendSpawner.CreateNpc(_friendSpawner.CurrentCount);
            _enemySpawner.CreateNpc(_enemySpawner.CurrentCount);
            _neutralSpawner.CreateNpc(_neutralSpawner.CurrentCount);
        }

        public int SpawnReinforcement(EntityType team, NpcSpawnPreset[] presets, int count, NpcSpawnPreset[] specialPresets = null)
        {
            // Teams other than Friend, Enemy and Neutral map to no spawner and yield 0.
            NpcSpawner spawner = team switch
            {
                EntityType.Friend => _friendSpawner,
                EntityType.Enemy => _enemySpawner,
                EntityType.Neutral => _neutralSpawner,
                _ => null,
            };
            if (spawner == null)
            {
                return 0;
            }

            return spawner.CreateReinforcement(presets, count, specialPresets);
        }

        public int GetCurrentCount(EntityType team)
        {
            NpcSpawner spawner = team switch
            {
                EntityType.Friend => _friendSpawner,
                EntityType.Enemy => _enemySpawner,
                EntityType.Neutral => _neutralSpawner,
                _ => null,
            };
            if (spawner == null)
            {
                return 0;
            }

            return spawner.CurrentCount;
        }

        private void HandleEnemyCountChanged(int currentCount, int maxCount)
        {
            Debug.Log($"any enemy die, current count: {currentCount}");

            // A spawn happens only when the count is at or above the spawner's PointCount. For
            // example, with PointCount 5, a count of 4 returns here, while a count of 5 creates
            // one more enemy.
            if (currentCount < _enemySpawner.PointCount)
            {
                return;
            }

            if (_debug)
            {
                return;
            }

            _enemySpawner.CreateNpc(1);
        }

        private void HandleFriendCountChanged(int currentCount, int maxCount)
        {
            Debug.Log($"any friend die, current count: {currentCount}");

            if (currentCount < _friendSpawner.PointCount)
            {
                return;
            }

            if (_debug)
            {
                return;
            }

            _friendSpawner.CreateNpc(1);
        }

        private void HandleNeutralCountChanged(int currentCount, int maxCount)
        {
            Debug.Log($"any friend die, current count: {currentCount}");

            if (currentCount < _neutralSpawner.PointCount)
            {
                return;
            }

            if (_debug)
            {
                return;
            }

            _neutralSpawner.CreateNpc(1);
        }
    }
}
