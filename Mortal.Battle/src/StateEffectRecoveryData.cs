/*
 * Gives a state-effect recovery value by level. Setup sets the level from a stat-conversion
 * collection's rounded summary, or from the default when no collection is assigned. Level exposes
 * that index, and CurrentData reads the table at it.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/State Effect Recovery Data")]
    public class StateEffectRecoveryData : ScriptableObject
    {
        public int Level { get { return _level; } }
        /// <summary>
        /// No clamping here, so _level must lie within _levelData.
        /// </summary>
        public float CurrentData { get { return _levelData[_level]; } }
        [SerializeField, Label("等級轉換數值")] private StatConvertCollectionData _levelCollectionData = default;
        [SerializeField, Label("預設等級")] private int _defaultLevel = default;
        [SerializeField] private int _level = default;

        [SerializeField] private float[] _levelData = default;

        public void Setup()
        {
            if (_levelCollectionData == null)
            {
                _level = _defaultLevel;
                return;
            }

            int level = Mathf.RoundToInt(_levelCollectionData.GetSummary());
            _level = level;
        }
    }
}
