/*
 * Library entry for a death, numbered by its position in the list. A reached entry shows the
 * numbered localized title, the description and a count filled into the System/CountText template.
 * An unreached entry writes only a numbered placeholder to a separate text object, which lives
 * under the unknown object that the base class shows in that case.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LibraryDeadItemPanel : LibraryItemPanel
    {
        [SerializeField]
        private Text _title = null!;

        [SerializeField]
        private Text _desc = null!;

        [SerializeField]
        private Text _count = null!;

        [SerializeField]
        private Text _unkonwnTitle = null!;

        /// <summary>
        /// The position given to Setup. LibraryPanel.UpdatePanel passes i + 1, so the first entry
        /// reads "1. …".
        /// </summary>
        private int _currentIndex;

        public override void Setup(LibraryItemData data, int index)
        {
            _data = data;
            _currentIndex = index;
            UpdateData();
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();

            string titleKey = LocalizationManager.Instance.LocaleResolver.GetString(_data.GetTitleKey());
            string descKey = LocalizationManager.Instance.LocaleResolver.GetString(_data.GetDescKey());

            string title = string.Format("{0}. {1}", _currentIndex, titleKey);

            SetText(_title, title);
            SetText(_desc, descKey);

            // The count is filled into the localized template's {0}. With a count of 3, "3" is
            // inserted.
            string countText = string.Format(
                LocalizationManager.Instance.LocaleResolver.GetString("System/CountText"),
                _data.Count.ToString()
            );
            SetText(_count, countText);
        }

        /// <summary>
        /// The base hook is empty, so not calling it changes nothing. The placeholder is "N. ？？？".
        /// </summary>
        protected override void UpdateUnKnownContent()
        {
            string title = string.Format("{0}. ？？？", _currentIndex);
            SetText(_unkonwnTitle, title);
        }
    }
}
