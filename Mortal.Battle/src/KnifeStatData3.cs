/*
 * Per-level KnifeStat3 table in a reorderable inspector list; CurrentData returns the entry at the
 * inherited _level, which must be in range.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      [CreateAssetMenu (menuName = "Mortal/Weapons/Knife 3")]
      public class KnifeStatData3 : WeaponStatData {
            [SerializeField, Label("等級數值"), ReorderableList] private KnifeStat3[] _levelData = null;
            public KnifeStat3 CurrentData => _levelData[_level];
      }
}
