/*
 * Tracks progress stored in a flag's State, clamped to 0.._max when read, and turns it into a
 * level by hundreds that selects one of three modifier arrays. Writes go straight to the flag
 * without clamping, so State can exceed _max or go negative while reads stay in range.
 */
using Mortal.Core;
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/ProgressLevelData")]
    public class ProgressLevelData : ScriptableObject
    {
        [SerializeField] private FlagData _flagData;
        [SerializeField] private int _max = 300;
        [SerializeField] private MartialModifyStat[] _level_01;
        [SerializeField] private MartialModifyStat[] _level_02;
        [SerializeField] private MartialModifyStat[] _level_03;

        public int GetData()
        {
            return Mathf.Clamp(_flagData.State, 0, _max);
        }

        public int GetLevel()
        {
            // Integer division: 0–99 gives level 0, 250 gives 2, and the default cap of 300 gives
            // 3.
            return GetData() / 100;
        }

        public void ResetData()
        {
            _flagData.State = 0;
        }

        public void SetData(int value)
        {
            _flagData.State = value;
        }

        public void AddData(int value)
        {
            _flagData.State += value;
        }

        public MartialModifyStat[] GetCurrentModifyStat()
        {
            // Level 0 returns null, so callers get no modifiers below 100 progress; a cap above
            // 399 would reach level 4 and also return null.
            switch (GetLevel())
            {
                case 1:
                    return _level_01;
                case 2:
                    return _level_02;
                case 3:
                    return _level_03;
                default:
                    return null;
            }
        }
    }
}
