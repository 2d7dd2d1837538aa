/*
 * Implements ILocaleResolver by forwarding to Lean Localization's static translation lookup and
 * current-language property.
 */
using Lean.Localization;
using UnityEngine;

namespace Mortal.Core
{
    public class LeanLocalizationResolver : ILocaleResolver
    {
        public Sprite GetSprite(string key)
        {
            return LeanLocalization.GetTranslationObject<Sprite>(key);
        }

        public string GetString(string key)
        {
            return LeanLocalization.GetTranslationText(key);
        }

        public void SetLang(string lang)
        {
            LeanLocalization.CurrentLanguage = lang;
        }

        public string GetCurrentLang()
        {
            return LeanLocalization.CurrentLanguage;
        }

        public string GetStoryText(string key)
        {
            // The literal "undefine" passes straight through without a lookup.
            if (key == "undefine")
            {
                return key;
            }
            
            // Story text lives under the "Story/" prefix. A blank or missing translation falls
            // back to the key itself, so the key shows in place of the text.
            var text = GetString("Story/" + key);
            
            return !string.IsNullOrWhiteSpace(text) ? text : key;
        }
    }
}
