/*
 * Library entry for an achievement. Setup stores the data and calls the base UpdateData, which
 * checks the data's count. A reached achievement shows its localized title, description, award and
 * optional picture. An unreached one still shows title and description, but hides the award behind
 * question marks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LibraryAchievementItemPanel : LibraryItemPanel
    {
        [SerializeField]
        private Text _title = null!;

        [SerializeField]
        private Text _desc = null!;

        [SerializeField]
        private Text _award = null!;

        [SerializeField]
        private Image _picture = null!;

        public override void Setup(LibraryItemData data, int index)
        {
            _data = data;
            UpdateData();
        }

        protected override void UpdateContent()
        {
            base.UpdateContent();

            // Despite the names, these variables hold the resolved strings, not the keys.
            string titleKey = LocalizationManager.Instance.LocaleResolver.GetString(_data.GetTitleKey());
            string descKey = LocalizationManager.Instance.LocaleResolver.GetString(_data.GetDescKey());
            string awardKey = LocalizationManager.Instance.LocaleResolver.GetString(_data.GetAwardKey());

            SetText(_title, titleKey);
            SetText(_desc, descKey);
            SetText(_award, awardKey);

            // The picture is optional, unlike the texts, which SetText already skips when null.
            if (_picture != null)
            {
                _picture.sprite = _data.Picture;
            }
        }

        protected override void UpdateUnKnownContent()
        {
            base.UpdateUnKnownContent();
            string titleKey = LocalizationManager.Instance.LocaleResolver.GetString(_data.GetTitleKey());
            string descKey = LocalizationManager.Instance.LocaleResolver.GetString(_data.GetDescKey());

            SetText(_title, titleKey);
            SetText(_desc, descKey);
            // Only the award is masked, so a locked achievement still reveals what it asks for.
            SetText(_award, "？？？");
        }
    }
}
