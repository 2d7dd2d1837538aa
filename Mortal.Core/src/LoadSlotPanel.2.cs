/*
 * Shows one save slot on the load screen and starts play from it. SetSlot sets the zero-padded
 * slot key. Setup reads that slot's save from SaveSystem and fills the title, time, delete button,
 * New Game Plus icon and focus marker. OnTitleClick then either loads the saved game or starts a
 * new one in that slot. Setup caches the save in _currentData, which drives HasSaveData, the text
 * and the click branch, so Setup must run before the panel reflects its slot.
 */
using Fungus;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LoadSlotPanel : MonoBehaviour
    {
        /// <summary>
        /// Slot key passed to SaveSystem, LoadGameSlot and the delete panel; SetSlot overwrites it
        /// with a zero-padded index.
        /// </summary>
        [SerializeField]
        private string _slot = "001";

        [SerializeField]
        private Text _slotText;

        /// <summary>
        /// Every label in this array and in _timeText gets the same string, so one slot can show
        /// its text in several places.
        /// </summary>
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
        /// When set, clicking a slot whose save is a demo save only selects the slot and loads
        /// nothing.
        /// </summary>
        [SerializeField]
        private bool _notLoadDemo;

        [SerializeField]
        LoadGameSlot _loadGameSlot;

        /// <summary>
        /// Null when the slot has no save; only Setup assigns it.
        /// </summary>
        private GameSave _currentData;

        public Button SlotButton
        {
            get { return _button; }
        }

        public Button DeleteButton
        {
            get { return _deleteButton; }
        }

        public bool HasSaveData
        {
            get { return _currentData != null; }
        }

        public void SetSlot(int index)
        {
            // Pads to at least three digits: index 7 gives "007" and 42 gives "042", while 1234
            // stays "1234" because PadLeft never truncates.
            _slot = index.ToString().PadLeft(3, '0');
            _loadGameSlot.SetSlot(_slot);
        }

        public void Setup()
        {
            LocalizationManager locealManager =  LocalizationManager.Instance;
            string slotText = locealManager.LocaleResolver.GetString("System/SaveSlotText");
            _slotText.text = string.Format(slotText, _slot);

            // Must be assigned before SetupText runs, because SetupText checks HasSaveData, which
            // reads this field rather than its argument.
            _currentData = SaveSystem.Instance.GetSaveData(_slot);

            SetupText(_currentData);
            
            if (_currentData != null)
            {
                _deleteButton.gameObject.SetActive(true);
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


            // The focus marker shows only on the panel whose key equals the slot SaveSystem has
            // selected.
            _focusObj.SetActive(SaveSystem.Instance.CurrentSlot == _slot);
        }

        private void SetupText(GameSave data)
        {
            LocalizationManager locealManager = LocalizationManager.Instance;

            var chapterText = "";
            var timeText = "";

            // An empty slot gets the localized no-data title and an empty time string.
            if (HasSaveData)
            {
                if (data.IsDemo)
                {
                    chapterText += "[試玩] ";
                }

                GameTime gameTime = new GameTime(data.CurrentYear, data.CurrentMonth, data.CurrentStage);
                var timeString = locealManager.LocaleResolver.GetString("System/GameTimeText");
                var yearString = locealManager.LocaleResolver.GetString(gameTime.YearText);
                var monthString = locealManager.LocaleResolver.GetString(gameTime.MonthText);
                var stageString = locealManager.LocaleResolver.GetString(gameTime.StageText);
                // The localized format receives the year, month and stage names as arguments 0, 1
                // and 2.
                chapterText += string.Format(timeString, yearString, monthString, stageString);

                // TimeTick is read as DateTime ticks and shown with a four-digit year and a
                // 24-hour clock.
                System.DateTime loadTime = new System.DateTime(data.TimeTick);

                timeText = loadTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
            else
            {
                chapterText = locealManager.LocaleResolver.GetString("System/NoData");
            }

            foreach (Text text in _titleText)
            {
                text.text = chapterText;
            }

            foreach (Text text in _timeText)
            {
                text.text = timeText;
            }
        }

        public void DeleteButtonClick()
        {
            LoadGamePanel.Instance.OpenDeletePanel(_slot);
        }

        public void OnTitleClick ()
        {
            // The slot is selected before the prepare check, so a click during preparation still
            // changes the selected slot but starts nothing.
            SaveSystem.Instance.SetSlot(_slot);

            if (SceneController.Instance.IsPrepare)
            {
                return;
            }

            // Both branches stop the music, save universe data and refresh missions. An existing
            // save then goes to its current scene, and an empty slot gets new game data and goes
            // to the story.
            if (_currentData != null)
            {
                if (_notLoadDemo && _currentData.IsDemo)
                {
                    return;
                }

                SaveSystem.Instance.SetSlot(_slot);
                SoundManager.Instance.StopMusic();
                SaveSystem.Instance.LoadGameData();
                SaveSystem.Instance.SaveUniverseData();
                MissionManagerData.Instance.UpdateCheckMissions();
                SceneController.Instance.LoadCurrentScene();
            }
            else
            {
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
