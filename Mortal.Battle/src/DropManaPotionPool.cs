/*
 * Object pool for ManaPotion instances, built on the shared generic pool.
 */
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle {
      public class DropManaPotionPool : Core.GenericObjectPool<ManaPotion> {
      }
}
