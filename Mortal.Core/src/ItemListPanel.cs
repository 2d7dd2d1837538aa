/*
 * Holds one toggle list of items inside a shared ToggleGroup. Items are added by reparenting them
 * under the group's transform and recording their Toggle, and ClearList destroys them all. Opening
 * the panel clears every highlight and then selects the first toggle. When the list is empty, it
 * instead hides the item detail and shows the empty text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class ItemListPanel : MonoBehaviour
    {
        [SerializeField]
        private ToggleGroup _content;
        [SerializeField]
        private CommonPanel _commonPanel;
        [SerializeField]
        private ItemStatPanel _itemPanel;
        [SerializeField]
        private GameObject _emptyText;
        private List<Toggle> _list = new List<Toggle>();

        public ToggleGroup Content
        {
            get
            {
                return _content;
            }
        }

        public void Show(bool show)
        {
            _commonPanel.Show(show);
        }

        public void AddItem(GameObject item)
        {
            // SetParent keeps the world transform, so the scale is reset afterwards to stop the
            // item inheriting a distorted size.
            item.transform.SetParent(_content.transform);
            item.transform.localScale = Vector3.one;
            var toggle = item.GetComponent<Toggle>();
            // Assigning the group makes this toggle mutually exclusive with the others in the
            // list.
            toggle.group = _content;
            _list.Add(toggle);
        }

        /// <summary>
        /// 清空列表
        /// </summary>
        public void ClearList()
        {
            // A fresh list replaces the old one. Destroy is deferred to the end of the frame, so
            // the child objects remain in the hierarchy until then.
            _list = new List<Toggle>();
            foreach (Transform child in _content.transform)
            {
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// 當視窗開啟時
        /// </summary>
        public void OnPanelOpen()
        {
            SetDefaultItem();
        }

        /// <summary>
        /// 關閉所有項目反白
        /// </summary>
        public void DisableToggleItem()
        {
            foreach (var toggle in _list)
            {
                MenuToggleButton menuToggleButton = toggle.GetComponent<MenuToggleButton>();
                if(menuToggleButton != null)
                {
                    // Init runs on each entry's MenuToggleButton before its toggle is turned off.
                    menuToggleButton.Init();
                }
                if (toggle.isOn)
                {
                    toggle.isOn = false;
                }
            }
        }

        /// <summary>
        /// 設定預設物品列
        /// </summary>
        private void SetDefaultItem()
        {
            DisableToggleItem();

            if (_list.Count > 0)
            {
                var toggle = _list[0];
                toggle.isOn = true;
                // The listeners are invoked explicitly with true so the selection handlers run for
                // the default item. Select then moves UI focus onto it.
                toggle.onValueChanged?.Invoke(true);
                toggle.Select();
                _emptyText.SetActive(false);
            }
            else
            {
                _itemPanel.ShowDetail(false);
                _emptyText.SetActive(true);
            }
        }
    }
}
