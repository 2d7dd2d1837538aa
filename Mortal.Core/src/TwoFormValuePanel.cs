/*
 * Shows one GameStat as a needle position and a localized level word. OnEnable sets the localized
 * title when a title label exists. UpdateStatus, called from outside, places the needle at
 * FinalValue/Max and looks up the level text.
 */
using UnityEngine;

namespace Mortal.Core
{
    public class TwoFormValuePanel : MonoBehaviour
    {
        [SerializeField] private GameStat _statData;
        [SerializeField] private UnityEngine.UI.Slider _niddleSlider;
        [SerializeField] private UnityEngine.UI.Text _titleText;
        [SerializeField] private UnityEngine.UI.Text _levelText;

        private void OnEnable()
        {
            if (_titleText != null)
            {
                string nameKey = _statData.GetLocaleKey(); 
                _titleText.text = LocalizationManager.Instance.LocaleResolver.GetString(nameKey);
            }
        }
        public void UpdateStatus()
        {
            var max = _statData.Max; 
            var value = _statData.FinalValue; 
            // Multiplying by 1f forces float division, so FinalValue 30 with Max 120 gives 0.25
            // rather than integer 0.
            float pct = value * 1f / max;
            _niddleSlider.value = pct;
            int level = GameStatUtils.GetGameStatLevel(value, max, _statData.LevelLength);
            string localeKey = $"StatLevel/{_statData.LevelText[level]}";
            _levelText.text = LocalizationManager.Instance.LocaleResolver.GetString(localeKey);
        }
    }

}
