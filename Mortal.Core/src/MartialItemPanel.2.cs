/*
 * Displays one book's localized name, martial level and image in all of its linked labels and
 * icons, and reports selection through a MartialItemEvent. Setup stores the book and refreshes the
 * display. UpdateStatus can be called again to redraw after the book changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class MartialItemPanel : MonoBehaviour
    {
        [SerializeField]
        private MartialItemEvent _event;

        [SerializeField]
        private Book _book;

        [SerializeField]
        private Text[] _nameText;

        [SerializeField]
        private Image[] _icon;

        [SerializeField]
        private Text[] _levelText;

        public Book Book
        {
            get { return _book; }
        }

        public void Setup(Book book)
        {
            _book = book;
            UpdateStatus();
        }

        public void UpdateStatus()
        {
            var bookName = LocalizationManager.Instance.LocaleResolver.GetString(_book.GetNameKey());
            foreach (Text text in _nameText)
            {
                text.text = bookName;
            }

            foreach (Text text in _levelText)
            {
                text.text = _book.CurrentMartialLevel.ToString();
            }

            foreach (Image image in _icon)
            {
                image.sprite = _book.Image;
            }
        }

        public void OnBookSelected (bool selected)
        {
            // A deselection, or a panel without a book, raises the event with null, so listeners
            // treat the selection as cleared instead of receiving a panel with no book.
            if (_book == null || !selected)
            {
                _event.Raise(null);
                return;
            }
            
            _event.Raise(this);
        }

    }
}
