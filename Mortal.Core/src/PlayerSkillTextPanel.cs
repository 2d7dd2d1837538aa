/*
 * Writes a talent's localized name and its level text into every assigned label, and reports
 * selection changes through a scriptable event.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class PlayerSkillTextPanel : MonoBehaviour
    {
        [SerializeField] private PlayerTalentDataEvent _event;
        [SerializeField] private Text[] _nameText;
        [SerializeField] private Text[] _levelText;

        private PlayerTalentData _data;

        public void Setup(PlayerTalentData data)
        {
            Setup(data, data.Level);
        }

        /// <summary>
        /// This overload lets the caller show a level other than data.Level.
        /// </summary>
        public void Setup(PlayerTalentData data, int level)
        {
            _data = data;
            var localizationManager = LocalizationManager.Instance;
            string nameValue = localizationManager.LocaleResolver.GetString(data.GetIdKey());
            foreach (var text in _nameText)
            {
                text.text = nameValue;
            }

            // For example, level 3 shows "Lv3"; when DisplayLevel is false, the level labels are
            // cleared.
            string levelValue = _data.DisplayLevel ? string.Format("Lv{0}", level) : "";
            foreach (var text in _levelText)
            {
                text.text = levelValue;
            }
        }

        public void OnItemSelected(bool selected)
        {
            if (selected)
            {
                // Deselection raises null so listeners can clear what they are showing.
                _event.Raise(_data);                
            }
            else
            {
                _event.Raise(null);
            }
        }
    }
}
