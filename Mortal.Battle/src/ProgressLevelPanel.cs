/*
 * Shows the level and in-level progress of one ProgressLevelData. Each frame it reads the current
 * value, updates the level number when the level changes, and sets the bar fill.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Battle
{
    public class ProgressLevelPanel : MonoBehaviour
    {
        [SerializeField] ProgressLevelData _progressData;
        [SerializeField] Text _text;
        [SerializeField] Image _bar;

        private int _currentLevel;

        private void Awake()
        {
            // The data is reset whenever this panel wakes, so the level starts at 0 and the text
            // shows "0".
            _progressData.ResetData();

            _currentLevel = 0;
            UpdateLevelText();
        }

        private void Update()
        {
            UpdateStatus();
        }

        public void SetValue(int value)
        {
            _progressData.SetData(value);
        }

        public void AddValue(int value)
        {
            _progressData.AddData(value);
        }

        private void UpdateStatus()
        {
            var value = _progressData.GetData();
            _progressData.SetData(value);

            var level = _progressData.GetLevel();

            if(level != _currentLevel)
            {
                _currentLevel = level;
                UpdateLevelText();
            }

            var pct = 0f;

            // At level 3 the bar is always shown full, whatever the value is.
            if(_currentLevel == 3)
            {
                pct = 1f;
            }
            else
            {
                // The fill is the part of the value above the level's 100-point base. For example,
                // value 150 at level 1 gives (150 - 100) / 100 = 0.5.
                var coefficient = 100 * level;
                pct = (value - coefficient) / 100f;
            }

            _bar.fillAmount = pct;
        }

        private void UpdateLevelText()
        {
            _text.text = _currentLevel.ToString();
        }
    }
}
