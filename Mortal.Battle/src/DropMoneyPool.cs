/*
 * Object pool for Money instances, built on the shared generic pool.
 */
using UnityEngine;
using Mortal.Core;

namespace Mortal.Battle {
      public class DropMoneyPool : Core.GenericObjectPool<Money> {
      }
}
