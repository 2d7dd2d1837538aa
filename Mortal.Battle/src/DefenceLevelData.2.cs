/*
 * Resolves a defence level index and returns the float configured for that level. Setup takes the
 * level from a rounded stat summary, or uses the default level when no collection is assigned.
 */
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Defence Level")]
    public class DefenceLevelData : ScriptableObject
    {
        
        [SerializeField, Label("等級轉換數值")]
        private StatConvertCollectionData _levelCollectionData;

        [SerializeField, Label("目前等級")]
        private int _level;

        [SerializeField, Label("預設等級")]
        private int _defaultLevel;

        [SerializeField, Range(0, 1)]
        private float[] _levelData;

        /// <summary>
        /// Valid only while _level is a valid index into _levelData; any other value makes the
        /// access throw IndexOutOfRangeException.
        /// </summary>
        public float Current => _levelData[_level];

        public void Setup()
        {
            if(_levelCollectionData == null)
            {
                _level = _defaultLevel;
                return;
            }


            // RoundToInt sends halves to the even integer: a summary of 2.6 gives level 3, 2.5
            // gives 2 and 3.5 gives 4.
            var result = Mathf.RoundToInt(_levelCollectionData.GetSummary());

            _level = result;
        }
    }
}
