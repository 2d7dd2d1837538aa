/*
 * Shows the game time as localized month and stage text joined by a dot; it refreshes on Start and
 * afterwards only when UpdateText is called.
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
            GameTime time = _data.GameTime;
            var locale = LocalizationManager.Instance;
            string monthText = locale.LocaleResolver.GetString(time.MonthText);
            string stageText = locale.LocaleResolver.GetString(time.StageText);
            _text.text = monthText + "‧" + stageText;
        }
    }
}
