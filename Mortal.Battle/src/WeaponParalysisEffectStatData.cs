/*
 * Paralysis weapon effect asset holding a per-level stat table; CurrentStat is the entry at
 * _level. Setup(int) sets the level directly, and the base Setup() derives it.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      [CreateAssetMenu (menuName = "Mortal/Weapons/Paralysis Effect Stat Data")]
      public class WeaponParalysisEffectStatData : WeaponEffectStatData {
            [SerializeField, Label("等級數值"), ReorderableList] private WeaponParalysisEffectStat[] _levelData = null;
            public override WeaponEffectType Type { get => WeaponEffectType.Paralysis; }
            public override WeaponEffectStat CurrentStat => _levelData[_level];

            public void Setup(int level) {
                  _level = level;
            }
      }
}
