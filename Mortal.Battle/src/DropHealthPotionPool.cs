/*
 * Object pool for HealthPotion instances, built on the shared generic pool.
 */
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle {
      public class DropHealthPotionPool : Core.GenericObjectPool<HealthPotion> {
      }
}
