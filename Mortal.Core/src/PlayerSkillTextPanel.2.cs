/*
 * Writes a talent's localized name and level to every bound name and level text. On selection it
 * raises an event carrying that talent, and on deselection it raises null so listeners can clear
 * their display.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class PlayerSkillTextPanel : MonoBehaviour
    {
        [SerializeField]
        private PlayerTalentDataEvent _event;
        [SerializeField]
        private Text[] _nameText;
        [SerializeField]
        private Text[] _levelText;

        private PlayerTalentData _data;

        public void Setup(PlayerTalentData data)
        {
            Setup(data, data.Level);
        }

        /// <summary>
        /// The level is passed separately so callers can show a level other than data.Level. With
        /// DisplayLevel off the level texts are blanked; otherwise they read, for example, Lv3.
        /// </summary>
        public void Setup(PlayerTalentData data, int level)
        {
            _data = data;
            var name = LocalizationManager.Instance.LocaleResolver.GetString(data.GetIdKey());
            foreach (var item in _nameText)
            {
                item.text = name;
            }

            var levelValue = _data.DisplayLevel
                ? $"Lv{level}"
                : "";
            foreach (var item in _levelText)
            {
                item.text = levelValue;
            }
        }

        public void OnItemSelected(bool selected)
        {
            if (selected)
            {
                // _data is null until Setup has run, so before that both branches raise null.
                _event.Raise(_data);
            }
            else
            {
                _event.Raise(null);
            }
        }
    }
}
