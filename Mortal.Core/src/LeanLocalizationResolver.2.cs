/*
 * Adapts Lean Localization to the ILocaleResolver interface. It reads translated text and sprites
 * by key and switches the current language.
 */
using Lean.Localization;
using UnityEngine;

namespace Mortal.Core
{
	public class LeanLocalizationResolver: ILocaleResolver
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

        public string GetCurrentLang() => LeanLocalization.CurrentLanguage;

        /// <summary>
        /// Story lookups prefix keys with Story/. The marker undefine and any blank translation
        /// fall back to the raw key, so a missing entry shows the key itself.
        /// </summary>
        public string GetStoryText(string key)
		{
			if (key == "undefine")
			{
				return key;
			}
			string result = GetString("Story/" + key);
			if (string.IsNullOrWhiteSpace(result))
			{
				return key;
			}
			return result;
		}
	}
}
