/*
 * Drives the inventory screen with three item lists: books, misc items and valuables. Opening
 * rebuilds each list from the ItemDatabase, creating one ItemToggleButton per item whose current
 * count is above zero and handing it to the matching ItemListPanel. It then selects the default
 * tab and shows only the book list. OnItemSelected fills the detail area with the item's image,
 * localized name, description and a seal label, and ShowDetail either reveals that area or clears
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using NaughtyAttributes;

namespace Mortal.Core
{
    public class ItemStatPanel : MonoBehaviour
    {
        [SerializeField]
        private InputActionAsset _inputActionAsset;
        [SerializeField, Label("詳細面板")]
        private CommonPanel _detailPanel;
        [SerializeField, Label("預設按鈕")]
        private Toggle _defaultToggle;
        [SerializeField]
        private Toggle[] _toggleButtons;
        [SerializeField, Label("物品 Prefab")]
        private ItemToggleButton _itemPrefab;
        [SerializeField, Label("物品名稱")]
        private Text _itemNameText;
        [SerializeField, Label("印章文字")]
        private Text _itemSealText;
        [SerializeField, Label("圖示")]
        private Image _itemImage;
        [SerializeField, Label("描述")]
        private Text _descText;

        [Header("清單")]
        [SerializeField, Label("書籍")]
        private ItemListPanel _book;
        [SerializeField, Label("雜物")]
        private ItemListPanel _misc;
        [SerializeField, Label("貴重品")]
        private ItemListPanel _special;

        /// <summary>
        /// Index into _toggleButtons of the tab last switched on; reset to 0 whenever the data is
        /// rebuilt.
        /// </summary>
        private int _currentToggleIndex;

        private void Awake()
        {
            for (int i = 0; i < _toggleButtons.Length; i++)
            {
                // A copy of the loop variable is captured, because a lambda capturing i directly
                // would see the value left after the loop instead of its own index.
                int index = i;
                _toggleButtons[index].onValueChanged.AddListener((status) =>
                {
                    if(status)
                    {
                        _currentToggleIndex = index;
                    }
                });
            }
        }

        public void OnPanelOpen()
        {
            UpdateData();
        }

        private void UpdateData()
        {
            var localeResolver = LocalizationManager.Instance.LocaleResolver;
            ItemDatabase data = ItemDatabase.Instance;

            // 書籍
            _book.ClearList();
            // Items with a count of zero or less are skipped, so used-up items drop out of the
            // list.
            foreach (var item in data.Books.List)
            {
                if (item.CurrentCount > 0)
                {
                    // Instantiated without a parent; AddItem later reparents it under the list's
                    // content and resets its scale.
                    var go = Instantiate(_itemPrefab);

                    // 名稱
                    string key = item.Id;
                    go.name = key;

                    // 設定
                    go.Setup(item, _book.Content);

                    // Setup has already joined the toggle to this list's ToggleGroup. AddItem
                    // assigns it again, places the object and records the toggle for default
                    // selection.
                    _book.AddItem(go.gameObject);
                }
            }

            // 雜物
            _misc.ClearList();
            // Same rebuild as for books, filling the misc list.
            foreach (var item in data.Miscs.List)
            {
                if (item.CurrentCount > 0)
                {
                    var go = Instantiate(_itemPrefab);

                    // 名稱
                    string key = item.Id;
                    go.name = key;

                    // 設定
                    go.Setup(item, _misc.Content);

                    _misc.AddItem(go.gameObject);
                }
            }

            // Same rebuild again, filling the valuables list.
            _special.ClearList();
            foreach (var item in data.Special.List)
            {
                if (item.CurrentCount > 0)
                {
                    var go = Instantiate(_itemPrefab);

                    // 名稱
                    string key = item.Id;
                    go.name = key;

                    // 設定
                    go.Setup(item, _special.Content);

                    _special.AddItem(go.gameObject);
                }
            }

            // Setting isOn to a value it already has fires no event, so the listeners are called
            // explicitly to make the tab's handlers run every time. Afterwards only the book list
            // is visible.
            _defaultToggle.isOn = true;
            _defaultToggle.onValueChanged?.Invoke(true);
            _currentToggleIndex = 0;

            _book.Show(true);
            _misc.Show(false);
            _special.Show(false);
        }

        public void OnItemSelected(IGameItem item)
        {
            // Name and description come from the item's own key methods, while the seal text is a
            // fixed label chosen from the item type.
            string id = item.Id;
            var itemType = item.ItemType;
            var localeResolver = LocalizationManager.Instance.LocaleResolver;

            // 物品名稱
            var itemName = localeResolver.GetString(item.GetNameKey());

            // 描述
            var desc = localeResolver.GetString(item.GetDescKey());

            _itemImage.sprite = item.Image;
            _itemNameText.text = itemName;
            _itemSealText.text = GetItemTypeText(itemType);
            _descText.text = desc;

            ShowDetail(true);
        }

        public void ShowDetail(bool show)
        {
            if(show)
            {
                _detailPanel.Show(true);
                _itemImage.gameObject.SetActive(true);
            }
            else
            {
                // The detail panel is not hidden with Show(false). Its canvas group is set through
                // SetCanvasGroup with 0.5 and two false flags, and the image and all texts are
                // cleared.
                _detailPanel.SetCanvasGroup(0.5f, false, false);
                _itemImage.gameObject.SetActive(false);
                _itemNameText.text = "";
                _descText.text = "";
                _itemSealText.text = "";
            }
        }

        /// <summary>
        /// Destroys every child of the given transform; the removal completes at the end of the
        /// frame.
        /// </summary>
        private void ClearChild(Transform transform)
        {
            foreach(Transform child in transform)
            {
                Destroy(child.gameObject);
            }
        }

        private string GetItemTypeText(GameItemType type)
        {
            string s = "";
            switch(type)
            {
                case GameItemType.書籍:
                    s = "書物";
                    break;
                case GameItemType.雜物:
                    s = "雜物";
                    break;
                case GameItemType.貴重品:
                    s = "寶物";
                    break;
            }

            return s;
        }
    }
}
