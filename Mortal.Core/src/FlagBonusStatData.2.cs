/*
 * Holds an inspector-set array of FateBonusFlagModel entries, exposed through List.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/數值/繼承旗標")]
    public class FlagBonusStatData : ScriptableObject
    {
        [SerializeField] private FateBonusFlagModel[] _list;

        public FateBonusFlagModel[] List => _list;
    }
}
