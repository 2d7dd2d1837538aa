/*
 * Object pool for Weapon instances, built on the shared generic pool.
 */
using UnityEngine;

namespace Mortal.Battle {
      public class BattleWeaponPool : Core.GenericObjectPool<Weapon> {
      }
}
