/*
 * Displays one numbered save slot and acts on it. Setup pulls the slot's GameSave from the save
 * system, fills the title and timestamp texts, and toggles the delete button and new-game-plus
 * icon. It also copies the empty state into the attached LoadGameSlot, which LoadGamePanel's
 * delete input reads. Clicking the title either loads the stored game or starts a new one in this
 * slot, and the delete button hands off to LoadGamePanel's confirmation dialog. SetSlot has to run
 * before Setup so the lookups use the generated id.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LoadSlotPanel : MonoBehaviour
    {
        /// <summary>
        /// Three-digit, zero-padded id used as the key for every save-system call; SetSlot replaces
        /// it.
        /// </summary>
        [SerializeField]
        private string _slot = "001";
        [SerializeField]
        private Text _slotText;
        [SerializeField]
        private Text[] _titleText;
        [SerializeField]
        private Text[] _timeText;
        [SerializeField]
        private Button _button;
        [SerializeField]
        private Button _deleteButton;
        [SerializeField]
        private GameObject _focusObj;
        [SerializeField]
        private GameObject _newGamePlusIcon;
        /// <summary>
        /// When set, clicking a slot that holds a demo save does nothing.
        /// </summary>
        [SerializeField]
        private bool _notLoadDemo;
        [SerializeField]
        private LoadGameSlot _loadGameSlot;

        public Button SlotButton => _button;
        public Button DeleteButton => _deleteButton;
        private GameSave _currentData;

        public bool HasSaveData => _currentData != null;
        
        public void SetSlot(int index)
        {
            // Pads to three characters, so 1 becomes "001" and 20 becomes "020"; numbers with
            // three or more digits stay as they are.
            _slot = index.ToString().PadLeft(3, '0');
            // The LoadGameSlot gets the same id so the delete action reaches this slot.
            _loadGameSlot.SetSlot(_slot);
        }

        public void Setup()
        {
            var language = LocalizationManager.Instance;
            var slotText = language.LocaleResolver.GetString("System/SaveSlotText");
            // The localized pattern receives the padded id as its single argument.
            _slotText.text = string.Format(slotText, _slot);

            // _currentData must be assigned before SetupText, because SetupText checks
            // HasSaveData, which reads this field rather than its parameter.
            _currentData = SaveSystem.Instance.GetSaveData(_slot);
            SetupText(_currentData);

            if (_currentData != null)
            {
                _deleteButton.gameObject.SetActive(true);
                // IsEmpty gates the delete input in LoadGamePanel, so it is kept in step with the
                // delete button's visibility.
                _loadGameSlot.IsEmpty = false;

                if (_currentData.NewGamePlus)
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
                _deleteButton.gameObject.SetActive(false);
                _newGamePlusIcon.SetActive(false);
                _loadGameSlot.IsEmpty = true;
            }

            // Highlights the slot that the save system has currently selected.
            _focusObj.SetActive(SaveSystem.Instance.CurrentSlot == _slot);
        }

        private void SetupText(GameSave data)
        {
            var language = LocalizationManager.Instance;
            var title = "";
            var time = "";

            if(HasSaveData)
            {
                // Demo saves get a fixed prefix ahead of the localized in-game date.
                if (data.IsDemo)
                {
                    title += "[試玩] ";
                }
                // GameTime turns year, month and stage into localization keys, which are then
                // placed into the GameTimeText pattern in that order.
                GameTime gameTime = new GameTime(data.CurrentYear, data.CurrentMonth, data.CurrentStage);
                var text = language.LocaleResolver.GetString("System/GameTimeText");
                string year = language.LocaleResolver.GetString(gameTime.YearText);
                string month = language.LocaleResolver.GetString(gameTime.MonthText);
                string stage = language.LocaleResolver.GetString(gameTime.StageText);
                title += string.Format(text, year, month, stage);
                // TimeTick is read as DateTime ticks, 100-nanosecond intervals counted from the
                // start of year 1.
                DateTime dt = new DateTime(data.TimeTick);
                time = dt.ToString("yyyy/MM/dd HH:mm:ss");
            }
            else
            {
                // An empty slot shows the NoData text and leaves the time labels blank.
                title = language.LocaleResolver.GetString("System/NoData");
            }
            foreach (var item in _titleText)
            {
                item.text = title;
            }

            foreach (var item in _timeText)
            {
                item.text = time;
            }
        }

        public void DeleteButtonClick()
        {
            LoadGamePanel.Instance.OpenDeletePanel(_slot);
        }

        public void OnTitleClick()
        {
            // The slot is recorded even when the method returns early below.
            SaveSystem.Instance.SetSlot(_slot);

            // While the scene controller is preparing, a click only changes the selected slot and
            // starts no load.
            if (SceneController.Instance.IsPrepare)
            {
                return;
            }

            if (_currentData != null)
            {
                // If find demo data, not load
                if (_notLoadDemo && _currentData.IsDemo)
                {
                    return;
                }

                // Loading path: stop the music, read the save into the game state, save the
                // universe data, re-check missions, then enter the saved scene.
                SaveSystem.Instance.SetSlot(_slot);
                SoundManager.Instance.StopMusic();
                SaveSystem.Instance.LoadGameData();
                SaveSystem.Instance.SaveUniverseData();
                MissionManagerData.Instance.UpdateCheckMissions();
                SceneController.Instance.LoadCurrentScene();
            }
            else
            {
                // An empty slot starts a new game in this slot and goes to the story scene instead
                // of a saved one.
                SaveSystem.Instance.SetSlot(_slot);
                SoundManager.Instance.StopMusic();
                SaveSystem.Instance.NewGameData();
                SaveSystem.Instance.SaveUniverseData();
                MissionManagerData.Instance.UpdateCheckMissions();
                SceneController.Instance.LoadStory();
            }
        }
    }
}
