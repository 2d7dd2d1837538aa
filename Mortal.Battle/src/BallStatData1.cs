/*
 * Per-level BallStat1 table; CurrentData returns the entry at the inherited _level, which must be
 * a valid array index.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      [CreateAssetMenu (menuName = "Mortal/Weapons/Ball 1")]
      public class BallStatData1 : WeaponStatData {
            [SerializeField, Label("等級數值")] private BallStat1[] _levelData = null;
            public BallStat1 CurrentData => _levelData[_level];
      }
}
