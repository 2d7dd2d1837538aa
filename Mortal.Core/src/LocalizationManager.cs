/*
 * Singleton MonoBehaviour that owns the active ILocaleResolver. It relays each Lean Localization
 * change, first to the accessibility runtime and then to subscribers of the static
 * OnLanguageChanged event.
 */
using LegendOfMortalAccessibilityMod;
using System;
using UnityEngine;
using Lean.Localization;

namespace Mortal.Core
{
    public class LocalizationManager : MonoBehaviour
    {
        public static event Action OnLanguageChanged;
        public static LocalizationManager Instance { get; private set; }
        public ILocaleResolver LocaleResolver { get; private set; }

        private void Awake()
        {
            Instance = this;
            // SystemSettings.SetLanguage reaches the resolver through Instance, so this Awake must
            // run before settings are loaded.
            LocaleResolver = new LeanLocalizationResolver();
            LeanLocalization.OnLocalizationChanged += HandleLocalizationChanged;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the static Lean event from calling into a destroyed manager.
            LeanLocalization.OnLocalizationChanged -= HandleLocalizationChanged;
        }

        private void HandleLocalizationChanged()
        {
            AccessibilityRuntime.NotifyLocalizationChanged();
            OnLanguageChanged?.Invoke();
        }
    }
}
