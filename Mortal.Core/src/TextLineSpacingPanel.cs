/*
 * Sets a legacy Text's line spacing from the current language and the text itself. Chinese and
 * Korean each have an ordered list of TextLineSpacingConfig entries. The first entry whose
 * CheckTextSize accepts the text gives the spacing. Any other language, or text that matches no
 * entry, falls back to _defaultLineSpacing.
 */
using UnityEngine;
using UnityEngine.UI;
using Fungus;

namespace Mortal.Core
{
    public class TextLineSpacingPanel : MonoBehaviour
    {
        [SerializeField] private Text _text;
        [SerializeField] private float _defaultLineSpacing;

        [SerializeField, NaughtyAttributes.Label("中文")] private TextLineSpacingConfig[] _config;
        [SerializeField, NaughtyAttributes.Label("韓文")] private TextLineSpacingConfig[] _config_kr;
        [SerializeField] private TextLineSpacingConfig[] _config_jp;
        [SerializeField] private TextLineSpacingConfig[] _config_en;

        private float _current; 

        private void OnEnable()
        {
        }

        public void UpdateLineSpacing()
        {
            _text.lineSpacing = GetFinalLineSpacing(_text.text);
        }
        /// <summary>
        /// Takes the text explicitly, so callers can set the spacing for a string other than the
        /// one the component currently holds.
        /// </summary>
        public void UpdateLineSpacing(string text)
        {
            _text.lineSpacing = GetFinalLineSpacing(text);
        }

        private float GetFinalLineSpacing(string text)
        {
            if (SystemSettings.IsChineseLanguage)
            {
                return GetTextLineSpacing(text, _config);
            }
            else if (SystemSettings.IsKoreanLanguage)
            {
                return GetTextLineSpacing(text, _config_kr);
            }

            return _defaultLineSpacing;
        }

        private float GetTextLineSpacing(string text, TextLineSpacingConfig[] config)
        {
            // First match wins, so the order of entries in the inspector decides which spacing
            // applies. An empty list yields the default.
            foreach (var child in config)
            {
                if (child.CheckTextSize(text))
                    return child.LineSpacing;
            }
            return _defaultLineSpacing;
        }
    }

}
