/*
 * Level-indexed relax water asset: Setup stores a level, and Current returns the RelaxWaterStat
 * stored at that index.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Relax Water Level")]
    public class RelaxWaterLevelData : ScriptableObject
    {
        [SerializeField]
        private int _level;

        [SerializeField]
        private RelaxWaterStat[] _levelData;

        public RelaxWaterStat Current => _levelData[_level];

        /// <summary>
        /// The level is not checked here; a value outside _levelData makes the next Current read
        /// throw.
        /// </summary>
        public void Setup(int level)
        {
            _level = level;
        }
    }
}
