/*
 * An asset holding an inspector-edited array of FateBonusPropertyModel entries, returned as-is
 * through List with no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/數值/繼承數值")]
    public class PlayerBonusStatData : ScriptableObject
    {
        [SerializeField] private FateBonusPropertyModel[] _list = default;

        public FateBonusPropertyModel[] List => _list;
    }
}
