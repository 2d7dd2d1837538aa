/*
 * Melee target picker: it returns the nearest attack target not already claimed by another entity
 * and marks it as claimed by this one. Otherwise it falls back to a random target.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Mortal.Core;

namespace Mortal.Battle
{
  public class WarriorSearchTarget : MonoBehaviour, ISearchTarget
  {
    private Entity _entity;

    void Awake()
    {
      _entity = GetComponent<Entity>();
    }

    public Entity Search()
    {
      if (!_entity.TryFindAttackTargets(out IEnumerable<Entity> _entities)) return null;

      float currentDistance = Mathf.Infinity;
      Vector3 origin = transform.position;
      Entity target = null;

      foreach (Entity entity in _entities)
      {
        float distance = Vector3.Distance(entity.transform.position, origin);

        if (distance < currentDistance)
        {
          // Claimed targets are skipped unless this entity is Neutral, which may take any target.
          if (entity.TargetedEntity == null || _entity.CurrentType == EntityType.Neutral)
          {
            // Only the final pick is claimed, after the loop.
            currentDistance = distance;
            target = entity;
          }
        }
      }

      if (target != null) target.TargetedEntity = _entity;

      // When every candidate is claimed, a random one is returned without being claimed.
      if (target == null)
      {
        // 隨機一個
        Entity[] array = _entities.ToArray();
        target = array[UnityEngine.Random.Range(0, array.Length)];
      }

      return target;
    }
  }
}
