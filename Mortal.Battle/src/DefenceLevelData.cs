/*
 * Picks a defence rate from a per-level table: Setup sets the level either to the default or to
 * the rounded summary of a stat-conversion collection, and Current reads the table at that level.
 */
using NaughtyAttributes;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Defence Level")]
    public class DefenceLevelData : ScriptableObject
    {
        /// <summary>
        /// Precondition: _level must be a valid index into _levelData, since this getter does not
        /// clamp it.
        /// </summary>
        public float Current { get { return _levelData[_level]; } }
        [SerializeField, Label("等級轉換數值")] private StatConvertCollectionData _levelCollectionData = default;
        [SerializeField, Label("目前等級")] private int _level = default;
        [SerializeField, Label("預設等級")] private int _defaultLevel = default;
        [SerializeField, Range(0, 1)] private float[] _levelData = default;

        public void Setup()
        {
            if (_levelCollectionData == null)
            {
                _level = _defaultLevel;
                return;
            }

            // RoundToInt rounds halves to even, so a summary of 2.5 gives level 2 and 3.5 gives
            // level 4.
            int level = Mathf.RoundToInt(_levelCollectionData.GetSummary());
            _level = level;
        }
    }
}
