/*
 * Groups the items of one stock set into books, miscellaneous items, specials and consumables.
 * ShopDatabase reads these arrays when it stocks the shop, and calls Reset on the default set when
 * it builds a new shop.
 */
using NaughtyAttributes;
using System.Linq;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/商店/商品", fileName = "ShopItems")]
    public class ShopItemsData : ScriptableObject
    {
        [SerializeField, Label("書籍")]
        ShopItem[] _books;

        [SerializeField, Label("雜項")]
        ShopItem[] _miscs;

        [SerializeField, Label("貴重品")]
        ShopItem[] _specials;

        [SerializeField, Label("消耗品")]
        ShopItem[] _consumables;

        [Button("重新排序")]
        private void Reorder()
        {
            // Sorts by each item's data id; the specials array is left in its current order.
            _books = _books.OrderBy(x => x.Data.Id).ToArray();
            _miscs = _miscs.OrderBy(x => x.Data.Id).ToArray();
            _consumables = _consumables.OrderBy(x => x.Data.Id).ToArray();
        }


        public ShopItem[] Books => _books;
        public ShopItem[] Miscs => _miscs;
        public ShopItem[] Specials => _specials;
        public ShopItem[] Consumables => _consumables;

        public void Reset()
        {
            ResetList(_books);
            ResetList(_miscs);
            ResetList(_consumables);
            ResetList(_specials);
        }

        void ResetList(ShopItem[] list)
        {
            // Each ShopItem resets itself, and a null array would throw here, so all four arrays
            // must be assigned on the asset.
            foreach (var item in list)
            {
                item.Reset();
            }
        }
    }
}
