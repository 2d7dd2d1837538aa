/*
 * Shows one auto-save slot in a load menu and loads that save when its title is clicked. Setup
 * reads the slot from SaveSystem and fills the slot label, the title and time texts, the delete
 * button and the new-game-plus icon, using SetupText for the in-game date and the real save time.
 * OnTitleClick switches SaveSystem to the slot, loads it, refreshes mission checks for the Story
 * and Free scenes and then loads the current scene.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Mortal.Management;

namespace Mortal.Core
{
    public class AutoSaveSlotPanel : MonoBehaviour, ILoadGameSlot
    {
        [SerializeField]
        private Text _slotText;
        [SerializeField]
        private Text[] _titleText;
        [SerializeField]
        private Text[] _timeText;
        [SerializeField]
        private Button _slotButton;
        [SerializeField]
        private Button _deleteButton;
        [SerializeField]
        private MenuToggleButton _menuToggleButton;
        [SerializeField]
        private GameObject _newGamePlusIcon;

        /// <summary>
        /// The key passed to SaveSystem for reading and loading, and to the delete panel.
        /// </summary>
        [SerializeField]
        private string _slot = "auto";

        /// <summary>
        /// When true, clicking the title does nothing for a save flagged as a demo.
        /// </summary>
        [SerializeField]
        private bool _notLoadDemo = false;

        public string Slot
        {
            get { return _slot; }
        }

        private AutoGameSave _currentData;

        public bool IsEmpty
        {
            get { return _currentData == null; }
        }

        public Button SlotButton
        {
            get { return _slotButton; }
        }

        public Button DeleteButton { get { return _deleteButton; } }

        /// <summary>
        /// Unlike IsEmpty, this also requires the wrapped GameSave to exist.
        /// </summary>
        public bool HasSaveData
        {
            get
            {
                return _currentData != null && _currentData.GameSave != null;
            }
        }

        private void Awake()
        {
            Setup();
        }

        /// <summary>
        /// Can be called again after Awake to re-read the slot. The menu toggle button is enabled
        /// in both branches, and its Init runs only after every label and button has been set.
        /// </summary>
        public void Setup()
        {
            _currentData = SaveSystem.Instance.GetAutoSaveData(_slot);

            if (_currentData != null)
            {
                LocalizationManager localizationManager = LocalizationManager.Instance;
                // The localized format receives the slot key in its first placeholder.
                string format = localizationManager.LocaleResolver.GetString("System/SaveSlotText");
                _slotText.text = string.Format(format, _currentData.Slot);
                SetupText(_currentData.GameSave);
                _deleteButton.gameObject.SetActive(true);
                _menuToggleButton.SetActive(true);
                if (_currentData.GameSave.NewGamePlus)
                {
                    _newGamePlusIcon.SetActive(true);
                }
                else
                {
                    _newGamePlusIcon.SetActive(false);
                }
            }
            else
            {
                _slotText.text = LocalizationManager.Instance.LocaleResolver.GetString("System/NoData");
                SetupText(null);
                _deleteButton.gameObject.SetActive(false);
                _menuToggleButton.SetActive(true);
                _newGamePlusIcon.SetActive(false);
            }

            _menuToggleButton.Init();
        }

        private void SetupText(GameSave data)
        {
            LocalizationManager localizationManager = LocalizationManager.Instance;

            string titleText = "";
            string timeText = "";

            if (HasSaveData)
            {
                // Demo saves get a fixed prefix in front of the date text.
                if (data.IsDemo)
                {
                    titleText += "[試玩] ";
                }

                // GameTime turns the saved year, month and stage into localization keys, and their
                // strings fill the three placeholders of the GameTimeText format.
                GameTime gameTime = new GameTime(data.CurrentYear, data.CurrentMonth, data.CurrentStage);
                string format = localizationManager.LocaleResolver.GetString("System/GameTimeText");
                string yearText = localizationManager.LocaleResolver.GetString(gameTime.YearText);
                string monthText = localizationManager.LocaleResolver.GetString(gameTime.MonthText);
                string stageText = localizationManager.LocaleResolver.GetString(gameTime.StageText);
                titleText += string.Format(format, yearText, monthText, stageText);

                // TimeTick holds DateTime ticks, shown as a four-digit year, month and day
                // followed by zero-padded 24-hour time.
                DateTime time = new DateTime(data.TimeTick);
                timeText = time.ToString("yyyy/MM/dd HH:mm:ss");
            }
            else
            {
                titleText = localizationManager.LocaleResolver.GetString("System/NoData");
            }

            // Every label in each array receives the same text.
            foreach (Text text in _titleText)
            {
                text.text = titleText;
            }

            foreach (Text text in _timeText)
            {
                text.text = timeText;
            }
        }

        /// <summary>
        /// Opens LoadGamePanel's delete panel for this slot; nothing is deleted here.
        /// </summary>
        public void DeleteButtonClick()
        {
            LoadGamePanel.Instance.OpenDeletePanel(_slot);
        }

        public void OnTitleClick()
        {
            if (_currentData != null)
            {
                if (_notLoadDemo && _currentData.GameSave.IsDemo)
                {
                    return;
                }

                // The order matters: the slot is set before loading, and CurrentScene is read
                // after AutoLoadGameData, so it comes from the loaded save.
                SaveSystem.Instance.SetSlot(_currentData.Slot);
                SoundManager.Instance.StopMusic();
                SaveSystem.Instance.AutoLoadGameData(_slot);
                string currentScene = PlayerStatManagerData.Instance.CurrentScene;
                // Both scene names lead to the same mission check, and any other scene skips it.
                if (currentScene == "Story")
                {
                    MissionManagerData.Instance.UpdateCheckMissions();
                }
                else if (currentScene == "Free")
                {
                    MissionManagerData.Instance.UpdateCheckMissions();
                }

                SceneController.Instance.LoadCurrentScene();
            }
        }
    }
}
