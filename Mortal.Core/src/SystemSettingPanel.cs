/*
 * Binds the system settings screen to the static SystemSettings store. Awake loads the stored
 * settings and builds one resolution toggle per entry in SystemSettings.Resolutions. Start then
 * copies the loaded values into the toggles, dropdowns and sliders, and enables or disables the
 * language dropdown. The public Set methods forward each widget change to SystemSettings, and Save
 * persists the result. Resolution toggles get their handlers through code that binds each toggle
 * to its array index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class SystemSettingPanel : MonoBehaviour
    {
        [SerializeField] private Dropdown _lang;
        [SerializeField] private Dropdown _resolution;
        [SerializeField] private Dropdown _gamepadIcon;
        [SerializeField] private Toggle _manualDestiny;
        [SerializeField] private Toggle _autoSaveHome;
        [SerializeField] private Toggle _skipUnreadStory;
        [SerializeField] private Toggle _readStoryColor;
        [SerializeField] private Toggle _braveMode;
        [SerializeField] private Toggle[] _dialogUISizeToggle;
        [SerializeField] private Toggle _fullscreenToggle;
        [SerializeField] private Slider _masterVolume;
        [SerializeField] private Slider _musicVolume;
        [SerializeField] private Slider _soundVolume;

        [SerializeField] private GameObject _resolutionButtonPrefab;
        [SerializeField] private ToggleGroup _resolutionToggleGroup; 


        [SerializeField] private Toggle[] _langToggle;
        [SerializeField] private GameObject _langButtons;
        [SerializeField] private GameObject _disableLangText;

        /// <summary>
        /// Inspector switch. When it is false, the language dropdown is disabled, a notice object
        /// is shown instead, and panel focus starts at the manual-destiny toggle.
        /// </summary>
        [SerializeField, NaughtyAttributes.Label("開啟語言設定")] private bool _activeLangSetting = true; 

        private void Awake()
        {
            // Loading happens in Awake so the values are ready when Start copies them into the
            // widgets.
            SystemSettings.Load();

            CreateResolutions();
        }
        private void Start()
        {
            UpdateGame();
            UpdateGraphics();
            UpdateSound();

            // Disabling the Dropdown component blocks interaction but leaves it visible, and the
            // notice object is shown alongside it.
            var include = _activeLangSetting; 
            if (include)
            {
                _lang.enabled = true;
                _disableLangText.SetActive(false);
            }
            else
            {
                _lang.enabled = false;
                _disableLangText.SetActive(true);
            }
        }


        private void UpdateLanguage()
        {
            var index = SystemSettings.Language; 
            _langToggle[index].isOn = true; 
        }


        /// <summary>
        /// Gives keyboard or gamepad navigation a starting selection: the language dropdown when it
        /// is active, otherwise the manual-destiny toggle. It then tells the accessibility runtime
        /// that this panel opened.
        /// </summary>
        public void OnPanelOpen()
        {
            if (_activeLangSetting)
            {
                _lang.Select(); 
            }
            else
            {
                _manualDestiny.Select(); 
            }
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyPanelOpen(this);
        }
        public void SetManualDestiny(bool value)
        {
            SystemSettings.SetManualDestiny(value);
        }
        public void SetAutoSaveHome(bool value)
        {
            SystemSettings.SetAutoSaveHome(value);
        }
        public void SetSkipUnreadStory(bool value)
        {
            SystemSettings.SetSkipUnreadStory(value);
        }
        public void SetReadStoryColor(bool value)
        {
            SystemSettings.SetReadStoryColor(value);
        }
        public void SetBraveMode(bool value)
        {
            SystemSettings.SetBraveMode(value);
        }
        public void SetDialogUISize(int index)
        {
            SystemSettings.SetDialogUISize(index);
        }
        public void SetLanguage(int index)
        {
            SystemSettings.SetLanguage(index);
        }
        public void SetResolution(int index)
        {
            SystemSettings.SetResolution(index);
        }
        public void SetGamepadIcon(int index)
        {
            SystemSettings.SetGamepadIcon(index);
        }
        public void SetFullscreen(bool fullscreen)
        {
            SystemSettings.SetFullscreen(fullscreen);
        }
        public void SetMasterVolume(float volume)
        {
            SystemSettings.SetMasterVolume(volume);
        }
        public void SetMusicVolume(float volume)
        {
            SystemSettings.SetMusicVolume(volume);
        }
        public void SetSoundVolume(float volume)
        {
            SystemSettings.SetSoundVolume(volume);
        }
        public void Save()
        {
            SystemSettings.Save();
        }
        private void UpdateGame()
        {
            _manualDestiny.isOn = SystemSettings.ManualDestiny;
            _autoSaveHome.isOn = SystemSettings.AutoSaveHome;
            _skipUnreadStory.isOn = SystemSettings.SkipUnreadStory;
            _readStoryColor.isOn = SystemSettings.ReadStoryColor;
            _braveMode.isOn = SystemSettings.BraveMode;
            // DialogUISize is used directly as an array index, so it must be a valid index into
            // _dialogUISizeToggle.
            _dialogUISizeToggle[SystemSettings.DialogUISize].isOn = true;
            _lang.value = SystemSettings.Language;
        }
        private void UpdateSound()
        {
            _masterVolume.value = (float)SystemSettings.MasterVolume;
            _musicVolume.value = (float)SystemSettings.MusicVolume;
            _soundVolume.value = (float)SystemSettings.SoundVolume;
        }
        /// <summary>
        /// Destroy is deferred to the end of the frame, so the old children stay under the group
        /// until then. New buttons are added in Resolutions order, so child i stands for
        /// Resolutions[i], labelled width x height, such as "1920x1080".
        /// </summary>
        private void CreateResolutions()
        {
            foreach (Transform child in _resolutionToggleGroup.transform)
            {
                Destroy(child.gameObject);
            }
            for (var i = 0; i < SystemSettings.Resolutions.Length; i++)
            {
                var resolution = SystemSettings.Resolutions[i];
                var text = $"{resolution.width}x{resolution.height}";
                var buttonObject = Instantiate(_resolutionButtonPrefab, _resolutionToggleGroup.transform);
                buttonObject.name = text;
                buttonObject.GetComponent<TextButton>().Setup(text);
                // Joining the group lets only one resolution toggle be on at a time.
                buttonObject.GetComponent<Toggle>().group = _resolutionToggleGroup;
            }
        }
        /// <summary>
        /// Binds each child toggle to the resolution with the same index. This relies on child
        /// order matching SystemSettings.Resolutions as built by CreateResolutions.
        /// </summary>
        public void SetResolutionToggleHandler()
        {
            for(var i=0; i < _resolutionToggleGroup.transform.childCount; i++)
            {
                var toggle = _resolutionToggleGroup.transform.GetChild(i).GetComponent<Toggle>();
                // The loop variable is copied so each closure keeps its own index. Capturing i
                // directly would give every listener the loop's final value.
                var index = i;
                // Clearing runtime listeners first keeps repeated calls from stacking duplicate
                // handlers. Listeners assigned in the inspector are not removed by this call.
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener(value =>
                {
                    // Only the toggle being switched on applies its resolution. The one the group
                    // switches off fires with false and is ignored.
                    if (value)
                        SetResolution(index);
                });
            }
        }
        /// <summary>
        /// Rebuilds the dropdown options in Resolutions order so ResolutionIndex selects the
        /// matching entry. RefreshShownValue then updates the caption to the new value.
        /// </summary>
        public void UpdateGraphics()
        {
            _resolution.ClearOptions();
            foreach (var resolution in SystemSettings.Resolutions)
            {
                var text = $"{resolution.width}x{resolution.height}";
                _resolution.options.Add(new Dropdown.OptionData(text));
            }
            _fullscreenToggle.isOn = SystemSettings.Fullscreen;
            _resolution.value = SystemSettings.ResolutionIndex;
            _resolution.RefreshShownValue();
            _gamepadIcon.value = SystemSettings.GamepadIconIndex;
            _gamepadIcon.RefreshShownValue();
        }

        private void SetToggleLangHandler()
        {
            for(var i=0; i < _langToggle.Length; i++)
            {
                var toggle = _langToggle[i];
                // Uses the same per-index capture as SetResolutionToggleHandler, so toggle i
                // selects language index i.
                var index = i;
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener(value =>
                {
                    if (value)
                        SetLanguage(index);
                });
            }
        }

        public void ResetSetting()
        {
           
        }
    }

}
