/*
 * Holds an array of FateBonusPropertyModel entries set in the inspector and exposes it through
 * List, with no logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

namespace Mortal.Core
{
    /// <summary>
    /// 單一繼承數值
    /// </summary>
    [CreateAssetMenu(menuName = "Mortal/數值/繼承數值")]
    public class PlayerBonusStatData : ScriptableObject
    {
        [SerializeField] private FateBonusPropertyModel[] _list = default;

        public FateBonusPropertyModel[] List => _list;
    }
}
