/*
 * Collects combat level assets and looks one up by asset name; the inspector button re-sorts the
 * list through the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Mortal.Core;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary> 戰鬥關卡數值資料 </summary>
    [CreateAssetMenu(menuName = "Mortal/Combat/Level Config")]
    public class CombatLevelConfig : CollectionData<CombatLevel>
    {
        [Button("排序")]
        private void Sort()
        {
            Resort();
        }

        /// <summary>
        /// Returns the first level whose object name matches exactly, or null if none does; with
        /// duplicate names the earlier entry wins.
        /// </summary>
        public CombatLevel Get(string name)
        {
            return List.FirstOrDefault(x => x.name == name);
        }
    }
}
