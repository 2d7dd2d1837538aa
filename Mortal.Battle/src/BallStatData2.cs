/*
 * Per-level BallStat2 table in a reorderable inspector list; CurrentData returns the entry at the
 * inherited _level, which must be in range.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      [CreateAssetMenu (menuName = "Mortal/Weapons/Ball 2")]
      public class BallStatData2 : WeaponStatData {
            [SerializeField, Label("等級數值"), ReorderableList] private BallStat2[] _levelData = null;
            public BallStat2 CurrentData => _levelData[_level];
      }
}
