/*
 * Shows the current in-game month and stage. It reads the GameTime from the data asset, resolves
 * both of its text keys through the localization resolver and joins them with a middle dot. Start
 * runs this once, and UpdateText can be called again later.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class GameDateTimeText : MonoBehaviour
    {
        [SerializeField]
        private GameTimeData _data;
        [SerializeField]
        private Text _text;

        private void Start()
        {
            UpdateText();
        }

        public void UpdateText()
        {
            GameTime now = _data.GameTime;
            var localeResolver = LocalizationManager.Instance;
            var monthText = localeResolver.LocaleResolver.GetString(now.MonthText);
            var stageText = localeResolver.LocaleResolver.GetString(now.StageText);
            _text.text = $"{monthText}‧{stageText}";
        }
    }
}
