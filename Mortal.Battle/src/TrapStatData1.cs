/*
 * Per-level TrapStat1 table in a reorderable inspector list; CurrentData returns the entry at the
 * inherited _level, which must be in range.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      [CreateAssetMenu (menuName = "Mortal/Weapons/Trap 1")]
      public class TrapStatData1 : WeaponStatData {
            [SerializeField, Label("等級數值"), ReorderableList] private TrapStat1[] _levelData = null;
            public TrapStat1 CurrentData => _levelData[_level];
      }
}
