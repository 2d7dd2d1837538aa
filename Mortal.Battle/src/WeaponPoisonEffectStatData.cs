/*
 * Poison weapon effect asset holding a per-level stat table; CurrentStat is the entry at _level,
 * which only the base Setup sets.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      [CreateAssetMenu (menuName = "Mortal/Weapons/Poison Effect Stat Data")]
      public class WeaponPoisonEffectStatData : WeaponEffectStatData {
            [SerializeField, Label("等級數值"), ReorderableList] private WeaponPoisonEffectStat[] _levelData = null;
            public override WeaponEffectType Type { get => WeaponEffectType.Poison; }
            public override WeaponEffectStat CurrentStat => _levelData[_level];
      }
}
