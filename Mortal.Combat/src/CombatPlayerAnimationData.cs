/*
 * Maps string keys to the player's animation entries for combat.
 */
using System.Linq;
using UnityEngine;

namespace Mortal.Combat
{
    /// <summary> 關卡主角動畫資料定義 </summary>
    [CreateAssetMenu(menuName = "Mortal/Combat/CombatPlayerAnimationData")]
    public class CombatPlayerAnimationData : ScriptableObject
    {
        [SerializeField] private CombatPlayerAnimationItem[] _animItem;

        public CombatPlayerAnimationItem GetByKey(string key)
        {
            // Linear search: the first item with an equal Key wins, and no match gives the item
            // type's default value.
            return _animItem.FirstOrDefault(x => x.Key == key);
        }
    }
}
