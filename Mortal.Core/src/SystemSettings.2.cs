/*
 * Keeps the player's system settings in static state and persists them to PlayerPrefs. It applies
 * them to the screen, to the Wwise sound engine through RTPC values, and to the localization
 * resolver. Toggles are stored as 0/1 ints and exposed as bools, while indexes select from the
 * resolution and language tables. Load reads each key or falls back to a default, then runs the
 * setters so the values take effect; Save writes them back. Combat speedup and the input-binding
 * JSON have their own save and load methods, apart from Save and Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lean.Localization;

namespace Mortal.Core
{
    public class SystemSettings
    {
        /// <summary>
        /// These RTPC names are passed to the sound engine and must match the parameters defined in
        /// the sound project.
        /// </summary>
        private static readonly string _rtpcMasterVolume = "MasterVolume";
        private static readonly string _rtpcMusicVolume = "MusicVolume";
        private static readonly string _rtpcSoundVolume = "SoundVolume";

        /// <summary>
        /// These are PlayerPrefs keys; renaming one makes existing players lose that saved setting.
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
        private static readonly string _inputActionKey = "System_InputAction";

        /// <summary>
        /// ResolutionIndex selects from this list, which runs from largest to smallest; with
        /// nothing saved, Load uses the last entry, 960x540.
        /// </summary>
        public static readonly Resolution[] Resolutions = {
            new Resolution(){ width = 3840, height = 2160 },
            new Resolution(){ width = 2560, height = 1440 },
            new Resolution(){ width = 1920, height = 1200 },
            new Resolution(){ width = 1920, height = 1080 },
            new Resolution(){ width = 1600, height = 900 },
            new Resolution(){ width = 1440, height = 900 },
            new Resolution(){ width = 1280, height = 800 },
            new Resolution(){ width = 1280, height = 720 },
            new Resolution(){ width = 960, height = 540 }
        };

        /// <summary>
        /// The order matches the values in _dicDefaultLang and the saved language index: 0 is
        /// traditional Chinese, 1 simplified Chinese, 2 Korean.
        /// </summary>
        public static readonly string[] LeanLanguages = { "ChineseTraditional", "ChineseSimplified", "Korean" };

        /// <summary>
        /// Maps the OS language to a LeanLanguages index when no language has been saved.
        /// </summary>
        private static Dictionary<SystemLanguage, int> _dicDefaultLang = new Dictionary<SystemLanguage, int>
        {
            { SystemLanguage.ChineseTraditional,  0 },
            { SystemLanguage.ChineseSimplified, 1 },
            { SystemLanguage.Korean, 2 }
        };

        /// <summary>
        /// These are ints so they can be written with PlayerPrefs.SetInt; 1 means on and any other
        /// value means off.
        /// </summary>
        private static int _autoSaveHome;
        private static int _skipUnreadStory;
        private static int _readStoryColor;
        private static int _fullscreen;
        private static int _lang;
        private static int _combatSpeedup;
        private static int _manualDestiny;

        public static int ResolutionIndex { get; set; }
        public static int GamepadIconIndex { get; set; }
        public static int MasterVolume { get; set; }
        public static int MusicVolume { get; set; }
        public static int SoundVolume { get; set; }
        /// <summary>
        /// Serialized input bindings as JSON; LoadInputActionJson sets an empty string when nothing
        /// is saved.
        /// </summary>
        public static string InputActionJson { get; set; }
        public static bool AutoSaveHome => _autoSaveHome == 1;
        public static bool SkipUnreadStory => _skipUnreadStory == 1;
        public static bool ReadStoryColor => _readStoryColor == 1;
        public static int Language => _lang;
        /// <summary>
        /// Reads LeanLanguages[_lang], so a _lang outside 0 to 2 throws.
        /// </summary>
        public static bool IsChineseLanguage
        {
            get
            {
                string lang = LeanLanguages[_lang];
                return lang == "ChineseTraditional" || lang == "ChineseSimplified";
            }
        }
        public static bool IsKoreanLanguage => LeanLanguages[_lang] == "Korean";
        public static bool ManualDestiny => _manualDestiny == 1;
        public static bool Fullscreen => _fullscreen == 1;
        public static bool CombatSpeedup => _combatSpeedup == 1;

        public static void SetManualDestiny(bool value) => _manualDestiny = value ? 1 : 0;

        public static void SetAutoSaveHome(bool value) => _autoSaveHome = value ? 1 : 0;

        public static void SetSkipUnreadStory(bool value) => _skipUnreadStory = value ? 1 : 0;

        public static void SetReadStoryColor(bool value) => _readStoryColor = value ? 1 : 0;

        /// <summary>
        /// Applies the chosen size with the current fullscreen flag; an index outside Resolutions
        /// throws before ResolutionIndex changes.
        /// </summary>
        public static void SetResolution(int index)
        {
            var resolution = Resolutions[index];
            Screen.SetResolution(resolution.width, resolution.height, Fullscreen);
            ResolutionIndex = index;
        }

        public static void SetFullscreen(bool fullscreen)
        {
            _fullscreen = fullscreen ? 1 : 0;
            Screen.fullScreen = fullscreen;
        }

        public static void SetMasterVolume(float volume)
        {
            // Convert.ToInt32 rounds the slider value to the nearest int, with halves going to
            // even (50.5 becomes 50), before it is stored and sent to the sound engine.
            MasterVolume = Convert.ToInt32(volume);
            AkSoundEngine.SetRTPCValue(_rtpcMasterVolume, MasterVolume);
        }

        public static void SetMusicVolume(float volume)
        {
            MusicVolume = Convert.ToInt32(volume);
            AkSoundEngine.SetRTPCValue(_rtpcMusicVolume, MusicVolume);
        }

        public static void SetSoundVolume(float volume)
        {
            SoundVolume = Convert.ToInt32(volume);
            AkSoundEngine.SetRTPCValue(_rtpcSoundVolume, SoundVolume);
        }

        /// <summary>
        /// LocalizationManager must already have woken, because the language is pushed through its
        /// resolver.
        /// </summary>
        public static void SetLanguage(int lang)
        {
            _lang = lang;
            string current = LeanLanguages[_lang];
            LocalizationManager.Instance.LocaleResolver.SetLang(current);
        }

        public static void SetGamepadIcon(int index) => GamepadIconIndex = index;

        public static void SetCombatSpeedup(bool value) => _combatSpeedup = value ? 1 : 0;

        /// <summary>
        /// Combat speedup and the input-action JSON are not written here; SaveCombatSpeedup and
        /// SaveInputActionJson handle them.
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
        }

        /// <summary>
        /// Defaults on first run are: lowest resolution, icon set 0, all volumes 100, manual
        /// destiny and autosave home on, unread-story skip off, read-story colour on, windowed
        /// mode, and the language taken from the OS.
        /// </summary>
        public static void Load()
        {
            ResolutionIndex = PlayerPrefs.HasKey(_resolutionIndexKey) ? PlayerPrefs.GetInt(_resolutionIndexKey) : Resolutions.Length - 1;
            GamepadIconIndex = PlayerPrefs.HasKey(_gamepadIconKey) ? PlayerPrefs.GetInt(_gamepadIconKey) : 0;
            MasterVolume = PlayerPrefs.HasKey(_masterVolumeKey) ? PlayerPrefs.GetInt(_masterVolumeKey) : 100;
            MusicVolume = PlayerPrefs.HasKey(_musicVolumeKey) ? PlayerPrefs.GetInt(_musicVolumeKey) : 100;
            SoundVolume = PlayerPrefs.HasKey(_soundVolumeKey) ? PlayerPrefs.GetInt(_soundVolumeKey) : 100;
            _manualDestiny = PlayerPrefs.HasKey(_manualDestinyKey) ? PlayerPrefs.GetInt(_manualDestinyKey) : 1;
            _autoSaveHome = PlayerPrefs.HasKey(_autosaveHomeKey) ? PlayerPrefs.GetInt(_autosaveHomeKey) : 1;
            _skipUnreadStory = PlayerPrefs.HasKey(_skipUnreadStoryKey) ? PlayerPrefs.GetInt(_skipUnreadStoryKey) : 0;
            _readStoryColor = PlayerPrefs.HasKey(_readStoryColorKey) ? PlayerPrefs.GetInt(_readStoryColorKey) : 1;
            _lang = PlayerPrefs.HasKey(_langKey) ? PlayerPrefs.GetInt(_langKey) : GetDefaultLangBySystemLang();
            _fullscreen = PlayerPrefs.HasKey(_fullscreenKey) ? PlayerPrefs.GetInt(_fullscreenKey) : 0;

            // The setters run only after every field is read, so SetResolution already sees the
            // loaded fullscreen flag. Because SetLanguage goes through the localizer, Load has to
            // run after LocalizationManager's Awake.
            SetResolution(ResolutionIndex);
            // Passing the value just loaded re-applies it to Screen.fullScreen.
            SetFullscreen(Fullscreen);
            SetMasterVolume(MasterVolume);
            SetMusicVolume(MusicVolume);
            SetSoundVolume(SoundVolume);
            SetLanguage(Language);
            SetGamepadIcon(GamepadIconIndex);
        }

        public static void SaveInputActionJson() => PlayerPrefs.SetString(_inputActionKey, InputActionJson);

        public static void LoadInputActionJson() => InputActionJson = PlayerPrefs.HasKey(_inputActionKey) ? PlayerPrefs.GetString(_inputActionKey) : "";

        public static void SaveCombatSpeedup() => PlayerPrefs.SetInt(_combatSpeedupKey, _combatSpeedup);

        public static void LoadCombatSpeedup() => _combatSpeedup = PlayerPrefs.HasKey(_combatSpeedupKey) ? PlayerPrefs.GetInt(_combatSpeedupKey) : 0;

        private static int GetDefaultLangBySystemLang()
        {
            var lang = Application.systemLanguage;

            if (_dicDefaultLang.ContainsKey(lang))
            {
                return _dicDefaultLang[lang];
            }

            // Any other OS language falls back to index 0, traditional Chinese.
            return 0;
        }
    }
}
