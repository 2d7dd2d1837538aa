/*
 * Resolves a state-effect recovery level and exposes the float configured for it. Setup reads the
 * level from a rounded stat summary, or falls back to the default level when no collection is
 * assigned.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/State Effect Recovery Data")]
    public class StateEffectRecoveryData : ScriptableObject
    {
        [SerializeField, Label("等級轉換數值")]
        private StatConvertCollectionData _levelCollectionData;

        [SerializeField, Label("預設等級")]
        private int _defaultLevel;

        [SerializeField]
        private int _level;

        [SerializeField]
        private float[] _levelData;

        public int Level => _level;

        /// <summary>
        /// Requires _level to index _levelData: a summary that rounds to 5 with only four entries
        /// throws here.
        /// </summary>
        public float CurrentData => _levelData[_level];

        public void Setup()
        {
            // With no collection, the default level is used directly and no rounding happens.
            if(_levelCollectionData == null)
            {
                _level = _defaultLevel;
                return;
            }


            var result = Mathf.RoundToInt(_levelCollectionData.GetSummary());

            _level = result;
        }
    }
}
