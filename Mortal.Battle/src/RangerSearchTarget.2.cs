/*
 * Ranged target picker: among the attack targets its Entity reports, it returns the closest one,
 * or null when none are found.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Mortal.Core;

namespace Mortal.Battle
{
  public class RangerSearchTarget : MonoBehaviour, ISearchTarget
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
        float distance = 0f;

        // Neutral entities measure flat distance ignoring the up axis; others compare only the z
        // gap, so from origin z 0 a target at z 1 beats one at z 3. Ties keep the earlier entity
        // because the test is strict.
        if (_entity.CurrentType == EntityType.Neutral)
        {
          distance = Vector3Extensions.DistanceIgnoreUpAxis(entity.transform.position, transform.position);
        }
        else
        {
          // Target 跟 Origin 的 z 軸差距最小值（找出差距最短的那個）
          distance = Math.Abs(entity.transform.position.z - origin.z);
        }

        if (distance < currentDistance)
        {
          currentDistance = distance;
          target = entity;
        }
      }

      return target;
    }
  }
}
