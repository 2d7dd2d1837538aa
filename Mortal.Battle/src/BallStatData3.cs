/*
 * Per-level BallStat3 table in a reorderable inspector list; CurrentData returns the entry at the
 * inherited _level, which must be in range.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      [CreateAssetMenu (menuName = "Mortal/Weapons/Ball 3")]
      public class BallStatData3 : WeaponStatData {
            [SerializeField, Label("等級數值"), ReorderableList] private BallStat3[] _levelData = null;
            public BallStat3 CurrentData => _levelData[_level];
      }
}
