/*
 * Fills one development entry from an UpgradeDevelopItem and reports selection through a shared
 * event. Setup must run before any toggle callback. It stores the item, shows the next item's icon
 * and localized name, and picks the unlocked or locked look from CheckConditions. It then writes
 * the required-level line. The toggle callback later raises the stored item, or null when the
 * entry is deselected.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class DevelopItemPanel : MonoBehaviour
    {
        [SerializeField] private UpgradeDevelopItemEvent _toggleEvent;
        [SerializeField] private UnityEngine.UI.Image[] _iconImage;
        [SerializeField] private UnityEngine.UI.Text _nameText;
        [SerializeField] private GameObject _publicObj;
        [SerializeField] private GameObject _alreadyDev;
        [SerializeField] private GameObject _lockObj;
        [SerializeField] private UnityEngine.UI.Text _levelText;

        private UpgradeDevelopItem _item;

        /// <summary>
        /// Wired to a toggle, this raises null on deselection so listeners can treat the entry as
        /// no longer chosen.
        /// </summary>
        public void OnToggleDevelopItem(bool toggle)
        {
            if (toggle)
            {
                _toggleEvent.Raise(_item);
            }
            else
            {
                _toggleEvent.Raise(null);
            }
        }
        public void Setup(UpgradeDevelopItem item)
        {
            var locale = LocalizationManager.Instance;
            _item = item;
            foreach (var child in _iconImage)
            {
                child.sprite = item.NextItem.Icon;
            }

            _nameText.text = LocalizationManager.Instance.LocaleResolver.GetString(item.NextItem.GetNameKey());

            var check = item.CheckConditions(); 

            _publicObj.SetActive(check);
            _lockObj.SetActive(!check);
            _alreadyDev.SetActive(item.NextItem.AlreadyDevelop);

            // The localized template goes to string.Format with the level as argument 0, so it
            // needs a {0} placeholder. For RequiredLevel 3, that placeholder receives "3".
            var locale_challenge_tip = locale.LocaleResolver.GetString("Develop/RequireLevel");
            var challenge = item.RequiredLevel;
            var finalChallenge = string.Format(locale_challenge_tip, challenge.ToString());
            _levelText.text = finalChallenge;
        }
    }
}
