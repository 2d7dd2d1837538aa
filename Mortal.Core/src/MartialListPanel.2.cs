/*
 * Keeps a martial list's toggles under one ToggleGroup and selects the first item whenever the
 * panel opens. AddItem parents each item under _content and records its Toggle. OnPanelOpen turns
 * all toggles off, then turns on and selects the first one, or hides the detail and shows the
 * empty text. ClearList forgets the recorded toggles and destroys the content's children.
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

        private List<Toggle> _list = new List<Toggle>();
         

        public ToggleGroup ToggleGroup
        {
            get { return _toggleGroup; }
        }

        public void AddItem(GameObject item)
        {
            item.transform.SetParent(_content);
            item.transform.localScale = Vector3.one;
            // Each added item must carry a Toggle component.
            var toggle = item.GetComponent<Toggle>();
            toggle.group = _toggleGroup;
            _list.Add(toggle);
        }

        public void OnPanelOpen()
        {
            DisableToggleItem();
            if (_list.Count > 0)
            {
                var toggle = _list[0];
                toggle.isOn = true;
                // Invoked explicitly so listeners receive true even if setting isOn raised no
                // change event.
                toggle.onValueChanged.Invoke(true);
                toggle.Select();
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
            _list = new List<Toggle>();
            foreach (Transform t in _content.transform)
            {
                Destroy(t.gameObject);
            }
        }
    }
}
