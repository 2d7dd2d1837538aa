/*
 * Represents one item entry in an inventory list. Setup stores the item and looks up its localized
 * name under a key built from the item type's string value, "/Name/" and the item id. It writes
 * the name and count into both the normal and the enabled text pair and joins the toggle to the
 * given group. RaiseActiveEvent forwards the stored item through the selection event.
 */
using UnityEngine;
using UnityEngine.UI;
using OBB.Framework.Extensions;

namespace Mortal.Core
{
    public class ItemToggleButton : MonoBehaviour
    {
        [SerializeField]
        private GameItemEvent _itemSelectedEvent;
        [SerializeField]
        private Text _normalText;
        [SerializeField]
        private Text _normalCountText;
        [SerializeField]
        private Text _enableText;
        [SerializeField]
        private Text _enableCountText;
        [SerializeField]
        private Toggle _toggle;
        private IGameItem _item;
        private string _key;

        public void Setup(IGameItem item, ToggleGroup group)
        {
            _item = item;

            string id = item.Id;
            var itemType = item.ItemType;
            var count = item.CurrentCount;

            var localeResolver = LocalizationManager.Instance.LocaleResolver;

            // 物品名稱
            var itemTypeName = itemType.GetStringValue();
            var itemName = localeResolver.GetString(itemTypeName + "/Name/" + id);

            _key = id;
            _toggle.group = group;
            _normalText.text = itemName;
            _enableText.text = itemName;
            // The count is written as a plain integer into both count texts.
            _normalCountText.text = count.ToString();
            _enableCountText.text = count.ToString();
        }

        public void RaiseActiveEvent(bool active)
        {
            // Calls with false raise nothing, so only a selection sends the item through the
            // event.
            if(active)
            {
                _itemSelectedEvent.Raise(_item);
            }
        }
    }
}
