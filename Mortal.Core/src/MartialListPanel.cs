/*
 * Keeps a list of toggle items placed under one content transform and grouped in one ToggleGroup.
 * On opening, it clears every toggle and then selects and activates the first one. When the list
 * has no items, it hides the detail panel and shows the empty message instead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class MartialListPanel : MonoBehaviour
    {
        [SerializeField]
        private Transform _content;
        [SerializeField]
        private ToggleGroup _toggleGroup;
        [SerializeField]
        private MartialPanel _martialPanel;
        [SerializeField]
        private GameObject _emptyText;

        List<Toggle> _list = new List<Toggle>();
        public ToggleGroup ToggleGroup => _toggleGroup;

        public void AddItem(GameObject item)
        {
            item.transform.SetParent(_content);
            // Scale is reset to 1 after the item is reparented under the content transform.
            item.transform.localScale = Vector3.one;
            // The item must carry a Toggle; it joins the shared group, and the order of AddItem
            // calls decides which item comes first.
            Toggle toggle = item.GetComponent<Toggle>();
            toggle.group = _toggleGroup;
            _list.Add(toggle);
        }

        public void OnPanelOpen()
        {
            DisableToggleItem();

            if (_list.Count > 0)
            {
                Toggle firstToggle = _list[0];
                firstToggle.isOn = true;
                // Listeners are called directly so they run even when setting isOn raised no
                // change event.
                firstToggle.onValueChanged.Invoke(true);
                firstToggle.Select();
                _emptyText.SetActive(false);
            }
            else
            {
                _martialPanel.ShowDetail(false);
                _emptyText.SetActive(true);
            }
        }

        public void DisableToggleItem()
        {
            foreach (Toggle item in _list)
            {
                if (item.isOn)
                {
                    item.isOn = false;
                }
            }
        }

        public void ClearList()
        {
            // The list is replaced before the children are destroyed; destruction finishes at the
            // end of the frame.
            _list = new List<Toggle>();
            foreach (Transform child in _content.transform)
            {
                Destroy(child.gameObject);
            }
        }
    }
}
