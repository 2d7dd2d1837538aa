/*
 * Holds one facility level's base income and the modify items applied at that level.
 * FacilityItemData picks the entry for flag state n at index n - 1.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/設施/設施等級", fileName = "FacilityLevelData")]
    public class FacilityLevelData : ScriptableObject
    {
        [SerializeField] [Label("基礎收益")] private int _baseValue;

        [SerializeField] [Label("數值調整")] private FacilityModifyItem[] _modifyData;

        public int BaseIncome => _baseValue;

        public FacilityModifyItem[] ModifyData => _modifyData;
    }
}
