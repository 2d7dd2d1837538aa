/*
 * Supplies a reflect-damage rate by level: Setup takes the level from a stat-conversion
 * collection's rounded summary, or from the default when no collection is assigned, and Current
 * reads a per-level table.
 */
using NaughtyAttributes;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Reflect Level")]
    public class ReflectLevelData : ScriptableObject
    {
        public float Current
        {
            get
            {
                // An unset or empty table yields 0; otherwise the level is clamped into range,
                // e.g. level 5 with a 3-entry table reads index 2 and level -2 reads index 0.
                if (_levelData == null || _levelData.Length == 0) return 0f;
                int clamped = Mathf.Clamp(_level, 0, _levelData.Length - 1);
                return _levelData[clamped];
            }
        }

        [SerializeField, Label("等級轉換數值")] private StatConvertCollectionData _levelCollectionData = default;
        [SerializeField, Label("目前等級")] private int _level = default;
        [SerializeField, Label("預設等級")] private int _defaultLevel = default;
        [SerializeField, Label("各等級反傷率"), Range(0, 1)] private float[] _levelData = default;

        public void Setup()
        {
            if (_levelCollectionData == null)
            {
                _level = _defaultLevel;
                return;
            }
            _level = Mathf.RoundToInt(_levelCollectionData.GetSummary());
        }
    }
}
