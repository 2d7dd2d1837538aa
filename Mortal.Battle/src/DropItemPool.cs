/*
 * Maps a drop item type to the singleton pool for its concrete class and takes one item from it.
 * Types without a case fall through and give null.
 */
using UnityEngine;

namespace Mortal.Battle {
      public static class DropItemPool {
            public static DropItem GetFromPool (DropItemType type) {
                  DropItem item = null;
                  switch(type) {
                        case DropItemType.銀兩: item = Core.GenericObjectPool<Money>.Instance.Get();
                        break;
                        case DropItemType.補體力: item = Core.GenericObjectPool<HealthPotion>.Instance.Get();
                        break;
                        case DropItemType.補內力: item = Core.GenericObjectPool<ManaPotion>.Instance.Get();
                        break;
                  }

                  // Callers must handle null for any type not listed in the switch.
                  return item;
            }
      }
}
