/*
 * Maps logical keys to Addressables address strings, with optional per-language overrides.
 * GetByKey reads the current language from LocalizationManager when one exists. It then finds the
 * first AddressableData whose Key matches and lets that entry choose its override or fall back to
 * its default address.
 */
using System.Linq;
using NaughtyAttributes;
using UnityEngine;

namespace Mortal.Core
{
    [CreateAssetMenu(menuName = "Mortal/AddressableCollectionData", fileName = "AddressableCollectionData")]
    public class AddressableCollectionData : ScriptableObject
    {
        [SerializeField] private AddressableData[] _data;
        public AddressableData[] Data => _data;

        [Button("排序")]
        void Resort()
        {
            // Sorts by Unity asset name, not by Key; lookups are linear scans, so the order only
            // decides which entry wins when two share a Key.
            _data = _data.OrderBy(x => x.name).ToArray();
        }


        public string GetByKey(string key)
        {
            // With no LocalizationManager the language is null, which makes every entry return its
            // default address.
            var lang = (LocalizationManager.Instance != null)
                ? LocalizationManager.Instance.LocaleResolver.GetCurrentLang()
                : null;
            return GetByKey(key, lang);
        }

        public string GetByKey(string key, string lang)
        {
            var data = _data.FirstOrDefault(x => x.Key == key);
            if (data != null)
            {
                return data.GetAddressKeyForLang(lang);
            }
            return null;
        }
    }

    [System.Serializable]
    public class AddressableLocaleEntry
    {
        [SerializeField, Label("語系")] private string _lang = "";
        [SerializeField, Label("AddressKey")] private string _addressKey = "";
        public string Lang => _lang;
        public string AddressKey => _addressKey;
    }

    [CreateAssetMenu(menuName = "Mortal/AddressableData", fileName = "AddressableData")]
    public class AddressableData : ScriptableObject
    {
        [SerializeField, Label("Key")] private string _key = "";
        [SerializeField] private string _addressKey;
        [SerializeField, Label("多語系覆寫")] private AddressableLocaleEntry[] _localeEntries;
        public string Key => _key;
        public string AddressKey => _addressKey;

        /// <summary>
        /// An override wins only when its Lang equals the requested language exactly and its
        /// AddressKey is non-empty; e.g. a matching entry with an empty AddressKey still yields
        /// _addressKey.
        /// </summary>
        public string GetAddressKeyForLang(string lang)
        {
            if (_localeEntries != null && !string.IsNullOrEmpty(lang))
            {
                var entry = _localeEntries.FirstOrDefault(x => x.Lang == lang);
                if (entry != null && !string.IsNullOrEmpty(entry.AddressKey))
                {
                    return entry.AddressKey;
                }
            }
            return _addressKey;
        }
    }
}
