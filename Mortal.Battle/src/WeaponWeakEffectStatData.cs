/*
 * Weak weapon effect asset holding a per-level stat table; CurrentStat is the entry at _level.
 * Setup(int) sets the level directly, while the base Setup() derives it.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      [CreateAssetMenu (menuName = "Mortal/Weapons/Weak Effect Stat Data")]
      public class WeaponWeakEffectStatData : WeaponEffectStatData {
            [SerializeField, Label("等級數值"), ReorderableList] private WeaponWeakEffectStat[] _levelData = null;
            public override WeaponEffectType Type { get => WeaponEffectType.Weak; }
            public override WeaponEffectStat CurrentStat => _levelData[_level];

            public void Setup(int level) {
                  _level = level;
            }
      }
}
