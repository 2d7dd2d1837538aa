/*
 * Picks a weapon reference item. It asks the player stat manager for the upgrade item of the
 * configured type, then returns the first item with the same Key, or null if none matches.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Mortal.Battle {
    [CreateAssetMenu (menuName = "Mortal/戰役/WeaponReference")]
    public class WeaponReferenceData : ScriptableObject {
        [SerializeField] private WeaponReferenceItem[] _items = null;

        public WeaponReferenceItem GetItem () {
            var upgradeItem = Core.PlayerStatManagerData.Instance.GetUpgradeItem (_itemType);
            return _items.FirstOrDefault (x => x.Key == upgradeItem.Key);
        }

        [SerializeField]
        private Core.UpgradeItemType _itemType = Core.UpgradeItemType.平射;
    }

}
