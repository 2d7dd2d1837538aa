/*
 * Holds the set of weapon effect assets and hands out random picks. Setup must run first: it
 * resolves each effect's level and copies all of them into _current. Get shuffles that list and
 * returns the first count entries, and GetByType returns the first entry of the given type. Before
 * Setup, _current is null and both lookups throw.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

namespace Mortal.Battle {
      [CreateAssetMenu (menuName = "Mortal/Weapons/Effect Collection Data")]
      public class WeaponEffectCollectionData : ScriptableObject {
            [SerializeField] private WeaponEffectStatData[] _data = null;
            public WeaponEffectStatData[] Data { get => _data; }
            private List<WeaponEffectStatData> _current = null;

            private void OnEnable () {
                  
            }

            //設定
            public void Setup() {
                  _current = new List<WeaponEffectStatData>();
                  
                  foreach(var d in _data) {
                        d.Setup();
                        _current.Add(d);
                  }
            }
            public WeaponEffectStatData[] Get (int count) {
                  Suffle();
                  // A count larger than the list returns every effect; zero or a negative count
                  // returns an empty array.
                  return _current.Take(count).ToArray();
            }

            //根據類型取得
            public WeaponEffectStatData GetByType  (WeaponEffectType type) {
                  // Returns null if no effect has that type; with several of one type, the one
                  // found depends on the last shuffle.
                  return _current.FirstOrDefault(x => x.Type == type);
            }

            //重新排序
            private void Suffle() {
                  for(var i = 0; i < _current.Count; i++) {
                        var o = _current[i];
                        // Fisher–Yates swap: the integer Random.Range excludes its max, so it
                        // picks from i to the last index, e.g. 0–2 for three items at i=0.
                        var randomIndex = Random.Range(i, _current.Count);
                        _current[i] = _current[randomIndex];
                        _current[randomIndex] = o;
                  }
            }
      }
}
