/*
 * Picks a random attackable target for one entity. It keeps entities from TryFindAttackTargets
 * that can be targeted and lie strictly closer than checkDistance, chooses one uniformly, and
 * records this entity as that target's TargetedEntity.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Battle
{
  /// <summary>
  /// Special_404_NpcSearchTarget：在距離內可被攻擊的目標中隨機挑選一個
  /// </summary>
  public class Special_404_NpcSearchTarget : MonoBehaviour, ISearchTarget
  {
    private Entity _entity;

    private readonly List<Entity> _candidates = new List<Entity>();

    void Awake()
    {
      _entity = GetComponent<Entity>();
    }

    /// <summary>
    /// 搜尋目標，找不到回傳 null
    /// </summary>
    /// <param name="checkDistance">武器偵測距離</param>
    public Entity Search(float checkDistance = float.PositiveInfinity)
    {
      if (!_entity.TryFindAttackTargets(out var entities))
      {
        return null;
      }
      Vector3 meltPosition = transform.position;

      _candidates.Clear();

      foreach (Entity item in entities)
      {
        // 判斷是否可被攻擊 + 距離條件
        if (item.CanTargeted && Vector3.Distance(item.transform.position, meltPosition) < checkDistance)
        {
          _candidates.Add(item);
        }
      }
      if (_candidates.Count == 0)
      {
        return null;
      }
      // Random.Range with int arguments excludes the maximum, so the index runs from 0 to Count
      // minus 1.
      Entity target = _candidates[Random.Range(0, _candidates.Count)];
      target.TargetedEntity = _entity;

      // 選完清空候選清單
      _candidates.Clear();
      return target;
    }
  }
}
