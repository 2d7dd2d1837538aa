/*
 * Shows the final value of one GameStat on the text component attached to the same object. It
 * polls the value every frame and rewrites the text only when it differs from the last value
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mortal.Core
{
    public class GameStatText : MonoBehaviour
    {
        [SerializeField]
        private GameStat _statData;
        private Text _text;
        private TextMeshProUGUI _textMeshPro;
        private int _currentValue;

        private void Awake()
        {
            // Legacy Text is preferred. TextMeshPro is looked up only when Text is absent, and an
            // error is logged if neither exists.
            _text = GetComponent<Text>();
            if(!_text)
            {
                _textMeshPro = GetComponent<TextMeshProUGUI>();
                if(!_textMeshPro)
                {
                    Debug.LogError("必須有 Text 或 TextMeshPro 元件");
                }
            }
        }

        private void OnEnable()
        {
            // The update is forced because the cached value starts at zero and may be stale after
            // a disable; without it, a stat of 0 would never be written.
            UpdateText(true);
        }

        private void Update()
        {
            UpdateText(false);
        }

        public void AddValue(int value)
        {
            _statData.AddValue(value, true);
        }

        private void UpdateText(bool forceUpdate)
        {
            if(!forceUpdate && _currentValue == _statData.FinalValue)
            {
                return;
            }

            _currentValue = _statData.FinalValue;
            if(_text)
            {
                _text.text = _currentValue.ToString();
            }
            else
            {
                _textMeshPro.text = _currentValue.ToString();
            }
        }
    }
}
