/*
 * Asset grouping facility item assets into a single serialized array behind a read-only accessor.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/設施/設施組態", fileName = "FacilityConfigData")]
    public class FacilityConfigData : ScriptableObject
    {
        [SerializeField] private FacilityItemData[] _data;

        public FacilityItemData[] Data => _data;
    }
}
