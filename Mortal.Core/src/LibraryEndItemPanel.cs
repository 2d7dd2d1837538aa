/*
 * Library entry for an ending. Setup hides the selection border, writes the entry number through
 * the System/EndText template and refreshes the visible or unknown state. Select and deselect
 * events toggle the border. A click raises the item event with this entry's data, which
 * LibraryPanel.OnEndGameItemClick can take to play the ending.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LibraryEndItemPanel : LibraryItemPanel, ISelectHandler, IDeselectHandler
    {
        [SerializeField]
        private LibraryItemEvent _clickEvent = null!;

        [SerializeField]
        private Text _index = null!;

        [SerializeField]
        private Image _picture = null!;

        [SerializeField]
        private GameObject _border = null!;

        public void OnClick()
        {
            // Unreached endings (count zero) and entries with no event assigned ignore clicks.
            if (_data.Count > 0 && _clickEvent != null)
            {
                Debug.Log("event raise.");
                _clickEvent.Raise(_data);
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            _border.SetActive(false);
        }

        public void OnSelect(BaseEventData eventData)
        {
            _border.SetActive(true);
        }

        public override void Setup(LibraryItemData data, int index)
        {
            // Clears any border left from an earlier selection before the entry is reused.
            _border.SetActive(false);
            _data = data;
            // The index fills {0} of the localized System/EndText template. For the third entry,
            // "3" is inserted.
            string text = string.Format(
                LocalizationManager.Instance.LocaleResolver.GetString("System/EndText"),
                index.ToString()
            );
            SetText(_index, text);
            UpdateData();
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();

            if (_picture != null)
            {
                _picture.sprite = _data.Picture;
            }
        }
    }
}
