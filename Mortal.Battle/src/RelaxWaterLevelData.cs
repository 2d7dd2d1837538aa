/*
 * Returns the relax-water stat at the level last passed to Setup; Setup stores that level
 * unchecked, so it must be a valid index into the table.
 */
using UnityEngine;

namespace Mortal.Battle
{
    [CreateAssetMenu(menuName = "Mortal/Characters/Relax Water Level")]
    public class RelaxWaterLevelData : ScriptableObject
    {
        public RelaxWaterStat Current { get { return _levelData[_level]; } }
        [SerializeField] private int _level = default;

        [SerializeField] private RelaxWaterStat[] _levelData = default;

        public void Setup(int level)
        {
            _level = level;
        }
    }
}
