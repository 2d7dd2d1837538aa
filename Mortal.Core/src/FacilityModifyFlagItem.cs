/*
 * Serializable pairing of a FlagData reference with an integer value, both exposed read-only.
 */
using UnityEngine;

namespace Mortal.Core
{
    [System.Serializable]
    public class FacilityModifyFlagItem
    {
        [SerializeField]
        private FlagData _data;

        [SerializeField]
        private int _value;

        public FlagData Data => _data;

        public int Value => _value;
    }
}
