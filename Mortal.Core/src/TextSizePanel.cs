/*
 * Picks a font size for a legacy Text each time the object is enabled, based on the text present
 * at that moment. Chinese and Korean use their own ordered TextSizeConfig lists, where the first
 * entry accepting the text supplies Size. Other languages and unmatched text use _defaultSize.
 */
using UnityEngine;
using UnityEngine.UI;
using Fungus;

namespace Mortal.Core
{
    public class TextSizePanel : MonoBehaviour
    {
        [SerializeField] private Text _text;
        [SerializeField] private int _defaultSize;

        [SerializeField, NaughtyAttributes.Label("中文")] private TextSizeConfig[] _config;
        [SerializeField, NaughtyAttributes.Label("韓文")] private TextSizeConfig[] _config_kr;
        [SerializeField] private TextSizeConfig[] _config_jp;
        [SerializeField] private TextSizeConfig[] _config_en;

        private void OnEnable()
        {
            // Changes to the text made after enabling have no effect on the size until the object
            // is enabled again.
            _text.fontSize = GetFinalTextSize();
        }

        private int GetFinalTextSize()
        {
            var t = _text.text;

            if (SystemSettings.IsChineseLanguage)
            {
                return GetText(t, _config);
            }
            else if (SystemSettings.IsKoreanLanguage)
            {
                return GetText(t, _config_kr);
            }

            return _defaultSize;
        }

        private int GetText(string text, TextSizeConfig[] config)
        {
            foreach (var child in config)
            {
                if (child.CheckTextSize(text))
                    return child.Size;
            }
            return _defaultSize;
        }
    }

}
