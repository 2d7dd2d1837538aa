/*
 * Keeps a queue of NPC presets sized to MaxCount and places them on child spawn points, tracking
 * how many NPCs remain. Setup must run first: it fills the queue through InitNpcList and
 * subscribes to every point's OnNpcRemove. CreateNpc moves presets from the queue onto empty
 * points. CreateReinforcement adds presets beyond the queue, spawning what fits and holding the
 * rest in a pending queue that HandleNpcRemove drains one per removal. CurrentCount starts at
 * MaxCount and falls on each removal, so it counts NPCs not yet removed, whether spawned or not.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace Mortal.Battle
{
  /// <summary>
  /// NPC生成器
  /// </summary>
  public class NpcSpawner : MonoBehaviour
  {
    /// <summary>
    /// 變更計數： Current Count， Max Count
    /// </summary>
    public event Action<int, int> OnCountChanged = (a, b) => { };

    [NaughtyAttributes.Label("NPC設定")]
    public List<NpcSpawnPreset> NpcPresets = new List<NpcSpawnPreset>();

    // 因為有時候 UnityEditor Transform 位置沒有精準，導致無法取得 spawnPoint 的陣列，故在此改為在程式碼執行時取得
    private CharacterSpawnPoint[] _spawnPoints;

    // NPC 生成佇列
    private Queue<NpcSpawnPreset> _npcQueue;

    // 增援排隊佇列（生成點全滿時暫存，等有 NPC 被移除後補上）
    private readonly Queue<NpcSpawnPreset> _pendingReinforcements = new Queue<NpcSpawnPreset>();

    // 曾經徵召過的特殊生怪 prefab（避免重複徵召）
    private readonly HashSet<GameObject> _spawnedSpecialPrefabs = new HashSet<GameObject>();

    /// <summary>
    /// 怪物個數上限
    /// </summary>
    public int MaxCount => _spawnerData.MaxCount;

    /// <summary>
    /// 生成點數量
    /// </summary>
    public int PointCount => _spawnPoints.Length;

    /// <summary>
    /// 怪物目前個數
    /// </summary>
    public int CurrentCount { get; private set; }



    /// <summary>
    /// Shared by InitNpcList and CreateReinforcement for every random pick.
    /// </summary>
    private readonly System.Random rnd = new System.Random(DateTime.Now.Millisecond);

    [SerializeField]
    [NaughtyAttributes.Label("備註說明")]
    private string _note;

    [SerializeField]
    [NaughtyAttributes.Label("數量設定")]
    private NpcSpawnerData _spawnerData;

    [SerializeField]
    [NaughtyAttributes.Label("特殊NPC")]
    private NpcSpawnPreset[] _specialNPCs;

    void OnDestroy()
    {
      // _spawnPoints stays null until Setup runs, hence the check.
      if (_spawnPoints != null)
      {
        foreach (CharacterSpawnPoint point in _spawnPoints)
        {
          point.OnNpcRemove -= HandleNpcRemove;
        }
      }
    }

    private void HandleNpcRemove()
    {
      // Every removal lowers the count, even when a pending reinforcement then fills the freed
      // point, because that reinforcement was already added to CurrentCount when it was queued.
      CurrentCount--;

      // 有角色離場代表有空位 → 優先補上排隊中的增援
      if (_pendingReinforcements.Count > 0)
      {
        // The point raising this event has already set IsEmpty back to true, so a free point is
        // normally found here. Only one queued preset is placed per removal.
        var point = GetEmptyPoint();
        if (point != null)
        {
          var preset = _pendingReinforcements.Dequeue();
          point.Create(preset);
        }
      }

      OnCountChanged.Invoke(CurrentCount, _spawnerData.MaxCount);
    }

    /// <summary>
    /// 初始化
    /// </summary>
    /// <param name="npcMaxCount"></param>
    /// <param name="spawnerObject"></param>
    public void Setup(int npcMaxCount, GameObject spawnerObject)
    {
      // Overwrites the serialized MaxCount before InitNpcList reads it, so the queue is sized to
      // npcMaxCount.
      _spawnerData.MaxCount = npcMaxCount;
      CurrentCount = _spawnerData.MaxCount;

      _npcQueue = new Queue<NpcSpawnPreset>();
      InitNpcList();

      // Points are the CharacterSpawnPoint components under spawnerObject in hierarchy order,
      // which is also the order GetEmptyPoint tries them in.
      _spawnPoints = spawnerObject.GetComponentsInChildren<CharacterSpawnPoint>();

      foreach (CharacterSpawnPoint point in _spawnPoints)
      {
        point.OnNpcRemove += HandleNpcRemove;
      }
    }

    /// <summary>
    /// 取得空圍點數
    /// </summary>
    /// <returns></returns>
    public int GetEmptyPointCount()
    {
      int count = 0;

      foreach (CharacterSpawnPoint item in _spawnPoints)
      {
        if (item.IsEmpty)
        {
          count++;
        }
      }
      return count;
    }

    /// <summary>
    /// 生成 NPC
    /// </summary>
    /// <param name="spawnCount"></param>
    public void CreateNpc(int spawnCount = 1)
    {
      // 生成個數是否超過 SpawnPoints
      int spawnPointsCount = _spawnPoints.Length;
      // Clamped to the number of points: 5 requested with 3 points runs the loop 3 times. An
      // iteration that finds no empty point, or an empty queue, places nothing, so fewer NPCs may
      // appear.
      spawnCount = spawnCount > spawnPointsCount ? spawnPointsCount : spawnCount;

      for (int i = 1; i <= spawnCount; i++)
      {
        // 是否生成數量超過 NPC 數量限制
        CharacterSpawnPoint point = GetEmptyPoint();

        if (point != null)
        {
          NpcSpawnPreset preset = _npcQueue.Count > 0 ? _npcQueue.Dequeue() : null;

          if (preset != null)
          {
            point.Create(preset);
          }
        }

      }
    }

    /// <summary>
    /// 產生 NPC 增援
    /// </summary>
    /// <param name="presets">可供隨機的 NPC 預設資料</param>
    /// <param name="count">要生成的隻數</param>
    /// <param name="specialPresets">
    /// 特殊生怪：符合條件者優先加入，每個 prefab 僅會被徵召一次。
    /// </param>
    public int CreateReinforcement(NpcSpawnPreset[] presets, int count, NpcSpawnPreset[] specialPresets = null)
    {
      // ----------  先組待生成清單（條件未達成/重複的會被過濾掉） ----------
      List<NpcSpawnPreset> pending = new List<NpcSpawnPreset>();

      if (specialPresets != null)
      {
        // Specials pass the same condition filter. HashSet.Add returns false for a prefab
        // recruited by an earlier call, so each special prefab is used at most once per spawner.
        // The break caps the specials at count.
        foreach (NpcSpawnPreset preset in GetConditionNpcSpawnerPreset(specialPresets))
        {
          if (pending.Count >= count) break;

          if (_spawnedSpecialPrefabs.Add(preset.Prefab))
          {
            pending.Add(preset);
          }
        }
      }

      // Example: count 3 with one new special leaves 2 random picks, drawn with replacement from
      // presets.
      int randomCount = count - pending.Count;

      if (randomCount > 0)
      {
        if (presets == null || presets.Length == 0)
        {
          Debug.LogWarning($"CreateReinforcement: presets 為空，少產生 {randomCount} 隻");
        }
        else
        {
          for (int i = 0; i < randomCount; i++)
          {
            pending.Add(presets[rnd.Next(presets.Length)]);
          }
        }
      }

      if (pending.Count == 0)
      {
        Debug.LogWarning("CreateReinforcement: 沒有可產生的角色");
        return 0;
      }

      // count becomes what will actually be placed or queued, so MaxCount and CurrentCount grow by
      // that number rather than by the request. For example, a request for 4 with empty presets
      // and one new special adds 1.
      count = pending.Count;

      // ---------- 逐一分配：有空位就生，沒有就進排隊佇列 ----------
      int spawned = 0;
      foreach (var preset in pending)
      {
        var point = GetEmptyPoint();

        // A preset that finds no empty point waits in _pendingReinforcements until HandleNpcRemove
        // frees a point.
        if (point == null)
        {
          _pendingReinforcements.Enqueue(preset);
          continue;
        }

        point.Create(preset);
        spawned++;
      }

      _spawnerData.MaxCount = _spawnerData.MaxCount + count;
      CurrentCount = CurrentCount + count;
      OnCountChanged(CurrentCount, _spawnerData.MaxCount);

      Debug.Log($"增援要求 {count} 隻，立即生成 {spawned} 隻，排隊中 {_pendingReinforcements.Count} 隻，目前 {CurrentCount}/{_spawnerData.MaxCount}");

      // Only NPCs spawned now are counted in the return value; queued ones are not.
      return spawned;
    }

    /// <summary>
    /// 取得空圍點
    /// </summary>
    /// <returns></returns>
    private CharacterSpawnPoint GetEmptyPoint()
    {
      // Returns the first empty point in array order, or null when every point is occupied.
      foreach (CharacterSpawnPoint point in _spawnPoints)
      {
        if (point.IsEmpty)
        {
          return point;
        }
      }

      return null;
    }

    /// <summary>
    /// 初始化 NPC 預設列表
    /// </summary>
    private void InitNpcList()
    {
      List<NpcSpawnPreset> randomPreset = GetConditionNpcSpawnerPreset(NpcPresets.ToArray());

      // 特殊 NPC 優先加入佇列，並從平均分配的名額中扣除
      List<NpcSpawnPreset> specialPresets = GetConditionNpcSpawnerPreset(_specialNPCs);

      // With no eligible random presets the method returns here, before any special preset is
      // queued, so the queue stays empty.
      if (randomPreset.Count <= 0) return;

      Dictionary<string, int> dict = new Dictionary<string, int>();

      // 初始化記錄（僅用來統計 Debug 的隨機分布）
      for (int id = 0; id < randomPreset.Count; id++)
      {
        string key = randomPreset[id].Prefab.name;
        // Two presets whose prefabs share a name share one entry.
        dict[key] = 0;
      }

      int[] prefabCounts = new int[randomPreset.Count];
      int count = _spawnerData.MaxCount;
      // Integer division: MaxCount 10 over 3 presets gives average 3, so prefabCounts is [3,3,3]
      // and halfCount is 9 before the specials are subtracted.
      int average = count / prefabCounts.Length;
      int halfCount = 0;

      // 每個怪物平均個數
      for (int index = 0; index < prefabCounts.Length; index++)
      {
        prefabCounts[index] = average;
        halfCount += average;
      }

      // 扣除特殊生怪預留的名額（不讓特殊生怪與非特殊的隨機生怪搶分配名額）
      halfCount -= specialPresets.Count;

      foreach (var preset in specialPresets)
      {
        _npcQueue.Enqueue(preset);
      }

      // 打亂 NPC 順序
      int maxCount = halfCount;
      // Draws halfCount presets without replacement. rndKey in [0, maxCount) walks the counts,
      // subtracting each until it falls inside one. With counts [3,3,3] and rndKey 4, the first
      // index leaves 1, which is below 3, so index 1 is taken and its count drops to 2. The counts
      // always sum to at least maxCount, so each draw finds an index.
      while (maxCount > 0)
      {
        // 隨機取得 NPC 生成物件索引值
        int rndKey = rnd.Next(maxCount);

        for (int key = 0; key < randomPreset.Count; key++)
        {
          // 生怪個數
          int value = prefabCounts[key];

          if (rndKey < value)
          {
            NpcSpawnPreset preset = randomPreset[key];
            GameObject prefab = preset.Prefab;
            dict[prefab.name]++;
            _npcQueue.Enqueue(preset);
            prefabCounts[key]--;
            maxCount--;
            break;
          }
          else
          {
            // 隨機數高於怪物個數計數，扣除對應值
            rndKey -= value;
          }

        }

      }

      // 剩下的隨機抽
      for (int remain = halfCount; remain < count - specialPresets.Count; remain++)
      {
        // This loop runs count minus the specials minus halfCount times; with the numbers above,
        // 10 - 2 - 7 gives 1 uniform pick.
        int key = rnd.Next(randomPreset.Count);
        NpcSpawnPreset preset = randomPreset[key];
        GameObject prefab = preset.Prefab;
        dict[prefab.name]++;
        _npcQueue.Enqueue(preset);
      }

      // Specials come first in the queue, then the drawn presets. When halfCount is not negative
      // the queue ends with exactly MaxCount entries.
      Debug.Log($"Queue count: {_npcQueue.Count}");

      for (int i = 0; i < dict.Count; i++)
      {
        var keyValuePairs = dict.ElementAt(i);
        Debug.Log($"Prefab: {keyValuePairs.Key}, Count: {keyValuePairs.Value}");
      }
    }

    /// <summary>
    /// Drops null entries and presets without a prefab. Presets with UseCondition are kept only
    /// when Condition.Execute() returns true; all others are kept.
    /// </summary>
    private List<NpcSpawnPreset> GetConditionNpcSpawnerPreset(NpcSpawnPreset[] list)
    {
      List<NpcSpawnPreset> presets = new List<NpcSpawnPreset>();

      foreach (var preset in list)
      {
        if (preset == null || preset.Prefab == null) continue;

        if (preset.UseCondition)
        {
          if (preset.Condition.Execute())
          {
            presets.Add(preset);
          }
        }
        else
        {
          presets.Add(preset);
        }
      }

      return presets;
    }
  }

}
