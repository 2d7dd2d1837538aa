// Stands in for Lean Localization's static API: the current language, and translations (text or objects such as
// sprites) looked up by phrase name in that language. There are no phrase assets here; the host or a test registers
// translations with AddTranslation.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lean.Localization
{
    public static class LeanLocalization
    {
        static readonly Dictionary<(string, string), object> translations = new Dictionary<(string, string), object>();
        static string currentLanguage;

        static LeanLocalization()
        {
            HostLoop.Resetting += () =>
            {
                translations.Clear();
                currentLanguage = null;
            };
        }

        public static event Action OnLocalizationChanged;

        // Setting a different language raises OnLocalizationChanged.
        public static string CurrentLanguage
        {
            get => currentLanguage;
            set
            {
                if (currentLanguage == value) return;
                currentLanguage = value;
                OnLocalizationChanged?.Invoke();
            }
        }

        // Host-facing: the translation of phrase `name` in `language` (a string, or an object such as a Sprite).
        public static void AddTranslation(string language, string name, object data) => translations[(language, name)] = data;

        public static string GetTranslationText(string name, string fallback = null, bool replaceTokens = true, GameObject replaceTokensForGameObject = null)
        {
            return Find(name) is string text ? text : fallback;
        }

        public static T GetTranslationObject<T>(string name, T fallback = null) where T : UnityEngine.Object
        {
            return Find(name) as T ?? fallback;
        }

        static object Find(string name)
        {
            if (name == null || currentLanguage == null) return null;
            translations.TryGetValue((currentLanguage, name), out var data);
            return data;
        }
    }
}
