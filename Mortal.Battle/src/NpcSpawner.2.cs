/*
 * Spawns NPCs at child spawn points from a queue built once per setup. CharacterSpawnPoint
 * instantiates one NPC at a time under itself, marks itself occupied and turns the character's
 * OnRemove into its own OnNpcRemove. NpcSpawner.Setup sets the target count, fills the queue from
 * presets whose conditions pass, then collects the spawn points and listens to each; CreateNpc
 * later dequeues presets into empty points. CurrentCount starts at MaxCount and drops by one per
 * removed NPC, reported through OnCountChanged, so it counts NPCs not yet removed rather than NPCs
 * on the field.
 */
using NaughtyAttributes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Mortal.Battle
{
    public class CharacterSpawnPoint : MonoBehaviour
    {
        public bool IsEmpty { get; private set; }
        /// <summary>
        /// Initialised with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action OnNpcRemove = () => { };

        private Character _instance = null;

        private void Awake()
        {
            IsEmpty = true;
        }

        private void OnDestroy()
        {
            if (_instance != null)
                _instance.OnRemove -= HandleCharacterRemove;
        }

        public void Create(NpcSpawnPreset preset)
        {
            IsEmpty = false;
            var pos = transform.position;
            // Only x is replaced, with -100 in world space, while y and z still come from the
            // point.
            pos.x = -100f;
            var obj = Instantiate(preset.Prefab, pos, Quaternion.identity, transform);
            _instance = obj.GetComponent<Character>();
            _instance.OnRemove += HandleCharacterRemove;
            if (preset.UseDialog)
                obj.GetComponent<NpcCharacter>()
                   .SetDialogData(preset.DialogData);
        }

        private void HandleCharacterRemove()
        {
            IsEmpty = true;
            OnNpcRemove();
        }
    }

    public class NpcSpawner : MonoBehaviour
    {
        public int MaxCount => _spawnerData.MaxCount;
        public int PointCount => _spawnPoints.Length;
        /// <summary>
        /// Starts at MaxCount in Setup and only decreases, once per NPC removal. For example,
        /// MaxCount 10 after three removals gives 7.
        /// </summary>
        public int CurrentCount { get; private set; }

        public event Action<int, int> OnCountChanged = (current, max) => { };

        [SerializeField, Label("備註說明")]
        private string _note;

        [SerializeField, Label("數量設定")]
        private NpcSpawnerData _spawnerData;

        [Label("NPC設定")]
        public List<NpcSpawnPreset> NpcPresets = new List<NpcSpawnPreset>();

        //由這些產生NPC
        private CharacterSpawnPoint[] _spawnPoints;

        private readonly System.Random rnd = new System.Random(DateTime.Now.Millisecond);

        //所有需要生成的角色，事先打亂再弄成Queue
        private Queue<NpcSpawnPreset> _npcQueue;

        [SerializeField, Label("特殊NPC")]
        private NpcSpawnPreset[] _specialNPCs;

        private void OnDestroy()
        {
            if (_spawnPoints != null)
                foreach (var point in _spawnPoints)
                    point.OnNpcRemove -= HandleNpcRemove;
        }

        private void HandleNpcRemove()
        {
            CurrentCount -= 1;
            OnCountChanged(CurrentCount, _spawnerData.MaxCount);
        }

        public void Setup(int npcMaxCount, GameObject spawnerObject)
        {
            // Setup must run before CreateNpc or GetEmptyPointCount, which use the queue and spawn
            // points it creates; MaxCount is written into _spawnerData here.
            _spawnerData.MaxCount = npcMaxCount;
            CurrentCount = _spawnerData.MaxCount;
            _npcQueue = new Queue<NpcSpawnPreset>();
            InitNpcList();
            _spawnPoints = spawnerObject.GetComponentsInChildren<CharacterSpawnPoint>();
            foreach (var point in _spawnPoints)
                point.OnNpcRemove += HandleNpcRemove;
        }

        public int GetEmptyPointCount()
        {
            int emptyPointCount = 0;
            foreach (var point in _spawnPoints)
            {
                if (point.IsEmpty)
                    emptyPointCount += 1;
            }
            return emptyPointCount;
        }

        public void CreateNpc(int spawnCount = 1)
        {
            int spawnPointCount = _spawnPoints.Length;
            // The request is capped at the number of points, and a pass that finds no empty point
            // spawns nothing and leaves the queue alone. For example, 5 requested with 4 points, 1
            // of them empty, spawns one NPC.
            spawnCount = spawnCount > spawnPointCount ? spawnPointCount : spawnCount;
            for (int i = 1; i <= spawnCount; i++)
            {
                CharacterSpawnPoint emptyPoint = GetEmptyPoint();
                if (emptyPoint != null)
                {
                    // Dequeue throws InvalidOperationException on an empty queue, so callers must
                    // not ask for more NPCs than the queue still holds.
                    NpcSpawnPreset preset = _npcQueue.Dequeue();
                    if (preset != null)
                        emptyPoint.Create(preset);
                }
            }
        }

        private CharacterSpawnPoint GetEmptyPoint()
        {
            foreach (var point in _spawnPoints)
            {
                // Returns the first empty point in child order, so points fill in hierarchy order.
                if (point.IsEmpty)
                    return point;
            }
            return null;
        }

        /// <summary>
        /// The queue holds special presets first, then an even shuffled share per preset, then
        /// random fill up to MaxCount. Example: MaxCount 10, 3 presets, 1 special gives 3 each, 9
        /// total, 8 shuffled, 1 random.
        /// </summary>
        private void InitNpcList()
        {
            var availablePresets = GetConditionNpcSpawnerPreset(NpcPresets.ToArray());
            var availableSpecialPresets = GetConditionNpcSpawnerPreset(_specialNPCs);
            // With no regular presets the queue stays empty, special presets included, and the
            // return also keeps the division below from dividing by zero.
            if (availablePresets.Count <= 0) return;

            var countResults = new Dictionary<string, int>();
            for (int i = 0; i < availablePresets.Count; i++)
            {
                // Presets sharing a prefab name share one counter; special presets are never
                // counted.
                string prefabName = availablePresets[i].Prefab.name;
                //統計最終結果有哪些NPC?Key: Prefab名稱 Value: 數量
                countResults[prefabName] = 0;
            }
            var presetEntryCounts = new int[availablePresets.Count];
            //最終生成數量
            int maxCount = _spawnerData.MaxCount;
            //把預設數量先依照個數切分出來
            int entryCounts = maxCount / presetEntryCounts.Length;

            // Integer division gives every preset the same share. With MaxCount 2 and 3 presets
            // the share is 0, and every entry comes from the random fill below.
            int totalEntryCount = 0;
            for (int i = 0; i < presetEntryCounts.Length; i++)
            {
                presetEntryCounts[i] = entryCounts;
                totalEntryCount += entryCounts;
            }

            //必須先扣除特殊NPC的生成PreSet數量
            totalEntryCount = totalEntryCount - availableSpecialPresets.Count;

            //先把特殊NPC放到Queue
            foreach (var preset in availableSpecialPresets)
            {
                //把結果放進Queue中
                _npcQueue.Enqueue(preset);
            }

            // 抽完所有的數量
            int remainNpcCount = totalEntryCount;
            // Draws without replacement, weighted by each preset's remaining share: an index below
            // remainNpcCount is walked through the shares until it falls inside one. For example,
            // with shares 3,3,3 and index 5: 5 is not below 3, so 3 is subtracted to give 2, which
            // is below the second share, so the second preset is queued and its share drops to 2.
            while (remainNpcCount > 0)
            {
                //取得啟始範圍，bound也是idx中最大的值
                int rangeEndIdx = rnd.Next(remainNpcCount);

                for (int i = 0; i < availablePresets.Count; i++)
                {
                    int eachPresetMaxCount = presetEntryCounts[i];
                    //洗牌用的圖解(https://i.stack.imgur.com/FS1YA.png)
                    if (rangeEndIdx < eachPresetMaxCount)
                    {
                        NpcSpawnPreset preset = availablePresets[i];
                        //統計各NPC最終出現的數量
                        countResults[preset.Prefab.name]++;
                        //把結果放進Queue中
                        _npcQueue.Enqueue(preset);
                        //減去抽到的數量
                        presetEntryCounts[i] -= 1;
                        //總計減掉抽到的數量(下一次範圍變小的意思)
                        remainNpcCount -= 1;
                        // Each draw finds a preset, because remainNpcCount never exceeds the sum
                        // of the shares, and lowers both by one, so the loop runs exactly as many
                        // times as remainNpcCount started at.
                        break;
                    }
                    else
                    {   //如果當前Idx還大於數量，就要依序減掉數量進到下一個數量判斷
                        rangeEndIdx -= eachPresetMaxCount;
                    }
                }
            }

            //最終結果如果還有剩餘，就進行亂數塞入
            for (int i = totalEntryCount; i < maxCount - availableSpecialPresets.Count; i++)
            {
                //取得Npc亂數出現起始資訊
                int rangeEndIdx = rnd.Next(availablePresets.Count);

                // Fills the remainder left by the integer division with uniformly random presets.
                // For example, MaxCount 10, 3 presets and 1 special give one entry, for i from 8
                // up to 9.
                NpcSpawnPreset preset = availablePresets[rangeEndIdx];
                //統計各NPC最終出現的數量
                countResults[preset.Prefab.name]++;
                _npcQueue.Enqueue(preset);
            }

            Debug.Log($"Queue count: {_npcQueue.Count}");
            for (int i = 0; i < countResults.Count; i++)
            {
                var result = countResults.ElementAt(i);
                Debug.Log($"Prefab: {result.Key}, Count: {result.Value}");
            }
        }

        private List<NpcSpawnPreset> GetConditionNpcSpawnerPreset(NpcSpawnPreset[] list)
        {
            var availableList = new List<NpcSpawnPreset>();
            foreach (var preset in list)
            {
                // Presets without a condition are always kept, the rest only when Execute returns
                // true, and the input order is preserved.
                if (preset.UseCondition)
                {
                    if (preset.Condition.Execute())
                        availableList.Add(preset);
                }
                else
                {
                    availableList.Add(preset);
                }
            }
            return availableList;
        }
    }
}
