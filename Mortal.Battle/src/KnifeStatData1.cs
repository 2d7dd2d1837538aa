/*
 * Per-level KnifeStat1 table in a reorderable inspector list; CurrentData returns the entry at the
 * inherited _level, which must be in range.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      [CreateAssetMenu (menuName = "Mortal/Weapons/Knife 1")]
      public class KnifeStatData1 : WeaponStatData {
            [SerializeField, Label("等級數值"), ReorderableList] private KnifeStat1[] _levelData = null;
            public KnifeStat1 CurrentData => _levelData[_level];
      }
}
