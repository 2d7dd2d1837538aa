/*
 * Shows one book's localized name, current martial level and image across several labels and
 * images, and reports selection changes through a MartialItemEvent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class MartialItemPanel : MonoBehaviour
    {
        [SerializeField]
        MartialItemEvent _event;
        [SerializeField]
        Book _book;
        [SerializeField]
        private Text[] _nameText;
        [SerializeField]
        private Image[] _icon;
        [SerializeField]
        private Text[] _levelText;

        public Book Book { get => _book; }

        public void Setup(Book book)
        {
            // The book is stored first because UpdateStatus reads it from the field.
            _book = book;
            UpdateStatus();
        }

        public void UpdateStatus()
        {
            // Expects a book to be set, either by Setup or by the serialized field.
            string name = LocalizationManager.Instance.LocaleResolver.GetString(_book.GetNameKey());
            foreach (var item in _nameText)
            {
                item.text = name;
            }

            int level = _book.CurrentMartialLevel;
            foreach (var item in _levelText)
            {
                item.text = level.ToString();
            }
            foreach (var item in _icon)
            {
                item.sprite = _book.Image;
            }
        }

        public void OnBookSelected(bool selected)
        {
            // Listeners receive null when deselected or when no book is set, and this panel
            // otherwise, so they can reach the book through Book.
            if (_book == null || selected == false)
            {
                _event.Raise(null);
                return;
            }

            _event.Raise(this);
        }
    }
}
