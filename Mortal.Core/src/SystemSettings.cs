/*
 * Static store for player system settings. Flags are held as 0/1 ints so they map directly onto
 * PlayerPrefs integers. Load reads every key, falling back to a default when a key is absent, then
 * passes each value through its setter. That pushes the values to the screen, to Wwise RTPCs and
 * to the localization resolver. Save writes the values back. Combat speedup and the input-action
 * JSON have their own save and load pairs and are not touched by Save or Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;


namespace Mortal.Core
{
    /// <summary>
    /// Every member is static, so the values are shared process-wide and stay at their field
    /// defaults until Load runs.
    /// </summary>
    public class SystemSettings
    {
        /// <summary>
        /// An index into Resolutions, not a pixel size.
        /// </summary>
        public static int ResolutionIndex { get; set; }
        public static int GamepadIconIndex { get; set; }
        public static int MasterVolume { get; set; }
        public static int MusicVolume { get; set; }
        public static int SoundVolume { get; set; }
        public static string InputActionJson { get; set; }

        /// <summary>
        /// A flag counts as on only when the stored int is exactly 1. Any other value reads as off.
        /// </summary>
        public static bool AutoSaveHome { get { return _autoSaveHome == 1; } }
        public static bool SkipUnreadStory { get { return _skipUnreadStory == 1; } }
        public static bool ReadStoryColor { get { return _readStoryColor == 1; } }
        public static int Language { get { return _lang; } }

        /// <summary>
        /// _lang indexes LeanLanguages, so it must be 0, 1 or 2 for this to resolve.
        /// </summary>
        public static bool IsChineseLanguage
        {
            get
            {
                string lang = LeanLanguages[_lang];

                return lang == "ChineseTraditional" || lang == "ChineseSimplified";
            }
        }

        public static bool IsKoreanLanguage
        {
            get
            {
                string lang = LeanLanguages[_lang];

                return lang == "Korean";
            }
        }

        /// <summary>
        /// These flag getters read the backing ints, so a set call shows here at once.
        /// </summary>
        public static bool ManualDestiny { get { return _manualDestiny == 1; } }
        public static bool Fullscreen { get { return _fullscreen == 1; } }
        public static bool CombatSpeedup { get { return _combatSpeedup == 1; } }
        public static bool BraveMode { get { return _braveMode == 1; } }
        /// <summary>
        /// A raw int whose meaning is left to the dialog UI.
        /// </summary>
        public static int DialogUISize { get { return _dialogUISize; } }

        public static void SetManualDestiny(bool value)
        {
            _manualDestiny = value ? 1 : 0;
        }

        public static void SetAutoSaveHome(bool value)
        {
            _autoSaveHome = value ? 1 : 0;
        }

        public static void SetSkipUnreadStory(bool value)
        {
            _skipUnreadStory = value ? 1 : 0;
        }

        public static void SetReadStoryColor(bool value)
        {
            _readStoryColor = value ? 1 : 0;
        }

        /// <summary>
        /// The current Fullscreen flag is passed along, so _fullscreen must already hold the wanted
        /// value when this is called.
        /// </summary>
        public static void SetResolution(int index)
        {
            Resolution rh = Resolutions[index];
            Screen.SetResolution(rh.width, rh.height, Fullscreen);
            // The index is stored after the screen call and is written out only by Save.
            ResolutionIndex = index;
        }

        public static void SetFullscreen(bool fullscreen)
        {
            _fullscreen = fullscreen ? 1 : 0;
            // Sets the flag and applies it to the screen right away.
            Screen.fullScreen = fullscreen;
        }

        public static void SetMasterVolume(float volume)
        {
            // Convert.ToInt32 rounds to the nearest even integer on ties, so 49.5 becomes 50 and
            // 50.5 also becomes 50. The RTPC is set globally (null game object) with a 0 ms
            // transition.
            MasterVolume = Convert.ToInt32(volume);
            AkSoundEngine.SetRTPCValue(_rtpcMasterVolume, MasterVolume, null, 0);
        }

        public static void SetMusicVolume(float volume)
        {
            MusicVolume = Convert.ToInt32(volume);
            AkSoundEngine.SetRTPCValue(_rtpcMusicVolume, MusicVolume, null, 0);
        }

        public static void SetSoundVolume(float volume)
        {
            SoundVolume = Convert.ToInt32(volume);
            AkSoundEngine.SetRTPCValue(_rtpcSoundVolume, SoundVolume, null, 0);
        }

        public static void SetLanguage(int lang)
        {
            // The index is stored first and then mapped to a Lean language name. It must lie
            // within LeanLanguages.
            _lang = lang;

            string type = LeanLanguages[_lang];

            // Depends on LocalizationManager.Instance having woken up.
            LocalizationManager.Instance.LocaleResolver.SetLang(type);
        }

        public static void SetGamepadIcon(int index)
        {
            GamepadIconIndex = index;
        }

        public static void SetCombatSpeedup(bool value)
        {
            // This value is not in Save. SaveCombatSpeedup persists it.
            _combatSpeedup = value ? 1 : 0;
        }

        public static void SetBraveMode(bool value)
        {
            _braveMode = value ? 1 : 0;
        }

        public static void SetDialogUISize(int value)
        {
            _dialogUISize = value;
        }

        /// <summary>
        /// Writes every setting except combat speedup and input actions. Flags go out as their raw
        /// 0/1 ints.
        /// </summary>
        public static void Save()
        {
            PlayerPrefs.SetInt(_resolutionIndexKey, ResolutionIndex);
            PlayerPrefs.SetInt(_masterVolumeKey, MasterVolume);
            PlayerPrefs.SetInt(_musicVolumeKey, MusicVolume);
            PlayerPrefs.SetInt(_soundVolumeKey, SoundVolume);
            PlayerPrefs.SetInt(_manualDestinyKey, _manualDestiny);
            PlayerPrefs.SetInt(_autosaveHomeKey, _autoSaveHome);
            PlayerPrefs.SetInt(_skipUnreadStoryKey, _skipUnreadStory);
            PlayerPrefs.SetInt(_readStoryColorKey, _readStoryColor);
            PlayerPrefs.SetInt(_langKey, _lang);
            PlayerPrefs.SetInt(_fullscreenKey, _fullscreen);
            PlayerPrefs.SetInt(_gamepadIconKey, GamepadIconIndex);
            PlayerPrefs.SetInt(_braveModeKey, _braveMode);
            PlayerPrefs.SetInt(_dialogUISizeKey, _dialogUISize);
        }

        public static void Load()
        {
            // The Steam Deck check inside GetResolutionIndex can replace the saved index.
            ResolutionIndex = GetResolutionIndex();
            GamepadIconIndex = PlayerPrefs.HasKey(_gamepadIconKey) ? PlayerPrefs.GetInt(_gamepadIconKey) : 0;
            // Defaults when a key is absent: all three volumes 100, manual destiny, home autosave
            // and read-story color on, and skip-unread, fullscreen, brave mode and dialog size 0.
            MasterVolume = PlayerPrefs.HasKey(_masterVolumeKey) ? PlayerPrefs.GetInt(_masterVolumeKey) : 100;
            MusicVolume = PlayerPrefs.HasKey(_musicVolumeKey) ? PlayerPrefs.GetInt(_musicVolumeKey) : 100;
            SoundVolume = PlayerPrefs.HasKey(_soundVolumeKey) ? PlayerPrefs.GetInt(_soundVolumeKey) : 100;
            _manualDestiny = PlayerPrefs.HasKey(_manualDestinyKey) ? PlayerPrefs.GetInt(_manualDestinyKey) : 1;
            _autoSaveHome = PlayerPrefs.HasKey(_autosaveHomeKey) ? PlayerPrefs.GetInt(_autosaveHomeKey) : 1;
            _skipUnreadStory = PlayerPrefs.HasKey(_skipUnreadStoryKey) ? PlayerPrefs.GetInt(_skipUnreadStoryKey) : 0;
            _readStoryColor = PlayerPrefs.HasKey(_readStoryColorKey) ? PlayerPrefs.GetInt(_readStoryColorKey) : 1;
            // On first run the language follows the OS language through _dicDefaultLang.
            _lang = PlayerPrefs.HasKey(_langKey) ? PlayerPrefs.GetInt(_langKey) : GetDefaultLangBySystemLang();
            _fullscreen = PlayerPrefs.HasKey(_fullscreenKey) ? PlayerPrefs.GetInt(_fullscreenKey) : 0;
            _braveMode = PlayerPrefs.HasKey(_braveModeKey) ? PlayerPrefs.GetInt(_braveModeKey) : 0;
            _dialogUISize = PlayerPrefs.HasKey(_dialogUISizeKey) ? PlayerPrefs.GetInt(_dialogUISizeKey) : 0;

            // The values are applied again through the setters. Resolution comes before
            // fullscreen, and both read the already loaded _fullscreen. Volume and language calls
            // push values out to Wwise and localization.
            SetResolution(ResolutionIndex);
            SetFullscreen(Fullscreen);
            SetMasterVolume(MasterVolume);
            SetMusicVolume(MusicVolume);
            SetSoundVolume(SoundVolume);
            SetLanguage(Language);
            SetGamepadIcon(GamepadIconIndex);
            SetBraveMode(BraveMode);
            SetDialogUISize(DialogUISize);
        }

        public static void SaveInputActionJson()
        {
            // Stores the JSON as given. Nothing here checks it.
            PlayerPrefs.SetString(_inputActionKey, InputActionJson);
        }

        public static void LoadInputActionJson()
        {
            // A missing key yields an empty string.
            InputActionJson = PlayerPrefs.HasKey(_inputActionKey) ? PlayerPrefs.GetString(_inputActionKey) : "";
        }

        public static void SaveCombatSpeedup()
        {
            PlayerPrefs.SetInt(_combatSpeedupKey, _combatSpeedup);
        }

        public static void LoadCombatSpeedup()
        {
            // Off when never saved.
            _combatSpeedup = PlayerPrefs.HasKey(_combatSpeedupKey) ? PlayerPrefs.GetInt(_combatSpeedupKey) : 0;
        }

        public static bool IsRunningOnSteamDeck()
        {
            return SteamUtils.IsSteamRunningOnSteamDeck();
        }

        /// <summary>
        /// Steam Deck is the only handheld check here.
        /// </summary>
        public static bool IsRunningOnHandheldConsole()
        {
            return IsRunningOnSteamDeck();
        }

        private static int GetDefaultLangBySystemLang()
        {
            // Example: a Korean OS maps to 2. Any OS language not in the table falls back to 0,
            // ChineseTraditional.
            SystemLanguage os = Application.systemLanguage;

            if (_dicDefaultLang.ContainsKey(os))
            {
                return _dicDefaultLang[os];
            }

            return 0;
        }

        private static int GetResolutionIndex()
        {
            int rc = 0;

            // The Steam Deck check comes first, so the saved index is ignored on every launch
            // there.
            if (IsRunningOnSteamDeck())
            {
                // On Steam Deck, default to the resolution with 16:10 aspect ratio.
                rc = _steamdeckRelosutionIndex;
            }
            else if (PlayerPrefs.HasKey(_resolutionIndexKey))
            {
                // The saved value is returned without a range check against Resolutions.
                rc = PlayerPrefs.GetInt(_resolutionIndexKey);
            }
            else
            {
                // Default to the last resolution.
                rc = Resolutions.Length - 1;
            }

            return rc;
        }

        /// <summary>
        /// Wwise RTPC names passed to AkSoundEngine.SetRTPCValue.
        /// </summary>
        private static readonly string _rtpcMasterVolume = "MasterVolume";
        private static readonly string _rtpcMusicVolume = "MusicVolume";
        private static readonly string _rtpcSoundVolume = "SoundVolume";
        /// <summary>
        /// PlayerPrefs keys. Saved data is found only under these exact strings, so changing any
        /// one drops that setting back to its default.
        /// </summary>
        private static readonly string _fullscreenKey = "System_Fullscreen";

        private static readonly string _resolutionIndexKey = "System_ResolutionIndex";
        private static readonly string _gamepadIconKey = "System_GamepadIconIndex";
        private static readonly string _masterVolumeKey = "System_MasterVolume";
        private static readonly string _musicVolumeKey = "System_MusicVolume";
        private static readonly string _soundVolumeKey = "System_SoundVolume";
        private static readonly string _manualDestinyKey = "System_ManualDestiny";
        private static readonly string _autosaveHomeKey = "System_AutoSaveHome";
        private static readonly string _skipUnreadStoryKey = "System_SkipUnreadStory";
        private static readonly string _readStoryColorKey = "System_ReadStoryColor";
        private static readonly string _langKey = "Systen_Language";
        private static readonly string _combatSpeedupKey = "System_CombatSpeedup";
        private static readonly string _braveModeKey = "System_BraveMode";
        private static readonly string _dialogUISizeKey = "System_DialogUISize";

        private static readonly string _inputActionKey = "System_InputAction";

        /// <summary>
        /// Must stay in step with the position of that entry in Resolutions.
        /// </summary>
        private static readonly int _steamdeckRelosutionIndex = 6;    // 1280x800

        /// <summary>
        /// Ordered from largest to smallest. Only width and height are filled in, and
        /// Screen.SetResolution uses just those.
        /// </summary>
        public static readonly Resolution[] Resolutions = new Resolution[]
        {
            new Resolution() { width = 3840, height = 2160 },
            new Resolution() { width = 2560, height = 1440 },
            new Resolution() { width = 1920, height = 1200 },
            new Resolution() { width = 1920, height = 1080 },
            new Resolution() { width = 1600, height = 900 },
            new Resolution() { width = 1440, height = 900 },
            new Resolution() { width = 1280, height = 800 },
            new Resolution() { width = 1280, height = 720 },
            new Resolution() { width = 960, height = 540 }
        };

        /// <summary>
        /// The order here defines the meaning of _lang, of the values in _dicDefaultLang and of the
        /// saved language int. Reordering it changes what existing saves select.
        /// </summary>
        public static readonly string[] LeanLanguages = new string[]
        {
            "ChineseTraditional",
            "ChineseSimplified",
            "Korean",
        };

        /// <summary>
        /// Maps an OS language to an index in LeanLanguages.
        /// </summary>
        private static Dictionary<SystemLanguage, int> _dicDefaultLang = new Dictionary<SystemLanguage, int>()
        {
            { SystemLanguage.ChineseTraditional, 0 },
            { SystemLanguage.ChineseSimplified, 1 },
            { SystemLanguage.Korean, 2 },
        };

        /// <summary>
        /// Backing ints for the flag and index properties. They stay 0 until Load fills them in.
        /// </summary>
        private static int _autoSaveHome = 0;
        private static int _skipUnreadStory = 0;
        private static int _readStoryColor = 0;
        private static int _fullscreen = 0;
        private static int _lang = 0;
        private static int _combatSpeedup = 0;
        private static int _braveMode = 0;
        private static int _dialogUISize = 0;
        private static int _manualDestiny = 0;
    }
}
