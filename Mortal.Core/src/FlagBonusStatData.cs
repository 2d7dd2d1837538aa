/*
 * Asset holding a serialized array of FateBonusFlagModel entries exposed through a read-only
 * property.
 */
using System.Collections.Generic;
using NaughtyAttributes;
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
