/*
 * Shows one auto-save slot in a load menu. Setup runs from Awake and can be called again. It
 * fetches the slot's data from SaveSystem and fills the slot label, the title and time texts, the
 * delete button and the new-game-plus icon. SetupText formats the in-game time and the real save
 * time. Clicking the title loads that save and its scene, and the delete button hands the slot key
 * to LoadGamePanel.
 */
namespace Mortal.Core
{
    using System;
    using UnityEngine;
    using UnityEngine.UI;

    public class AutoSaveSlotPanel : MonoBehaviour, ILoadGameSlot
    {
        /// <summary>
        /// The same key is used to look up, load and delete the slot.
        /// </summary>
        [SerializeField]
        private string _slot = "auto";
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
        /// When set, clicking a demo save does nothing.
        /// </summary>
        [SerializeField]
        private bool _notLoadDemo;

        /// <summary>
        /// Null when the slot has no save; IsEmpty and HasSaveData both derive from it.
        /// </summary>
        private AutoGameSave _currentData;

        public string Slot => this._slot;
        public bool IsEmpty => this._currentData == null;
        public Button SlotButton => this._slotButton;
        public Button DeleteButton => this._deleteButton;
        public bool HasSaveData => (this._currentData != null) && (this._currentData.GameSave != null);

        private void Awake()
        {
            Setup();
        }

        public void Setup()
        {
            // The data is re-read on every call, so a repeat Setup reflects the current save
            // state.
            this._currentData = SaveSystem.Instance.GetAutoSaveData(this._slot);
            if (this._currentData != null)
            {
                // The localized format string has one placeholder, which is filled with the slot's
                // name.
                var locale = LocalizationManager.Instance.LocaleResolver.GetString("System/SaveSlotText");
                this._slotText.text = string.Format(locale, this._currentData.Slot);
                this.SetupText(this._currentData.GameSave);
                this._deleteButton.gameObject.SetActive(true);
                this._menuToggleButton.SetActive(true);

                if (this._currentData.GameSave.NewGamePlus)
                {
                    this._newGamePlusIcon.SetActive(true);
                }
                else
                {
                    this._newGamePlusIcon.SetActive(false);
                }
            }
            else
            {
                this._slotText.text = LocalizationManager.Instance.LocaleResolver.GetString("System/NoData");
                this.SetupText(null);
                this._deleteButton.gameObject.SetActive(false);
                // The menu toggle is active in both branches; only the delete button and icon
                // depend on data.
                this._menuToggleButton.SetActive(true);
                this._newGamePlusIcon.SetActive(false);
            }
            // Init runs after the visibility changes above have been applied.
            this._menuToggleButton.Init();
        }

        /// <summary>
        /// Builds a single title string and a single time string, then writes them to every Text in
        /// the two arrays.
        /// </summary>
        private void SetupText(GameSave data)
        {
            var localization = LocalizationManager.Instance;
            var titleText = "";
            var timeText = "";

            // Tests the panel's own _currentData rather than the data argument, so Setup must
            // assign _currentData first.
            if (HasSaveData)
            {
                if (data.IsDemo)
                {
                    // A fixed tag is prefixed for demo saves, ahead of the formatted game time.
                    titleText += "[試玩] ";
                }
                GameTime gameTime = new GameTime(data.CurrentYear, data.CurrentMonth, data.CurrentStage);
                var gameTimeTextLocale = localization.LocaleResolver.GetString("System/GameTimeText");
                var yearText = localization.LocaleResolver.GetString(gameTime.YearText);
                var monthText = localization.LocaleResolver.GetString(gameTime.MonthText);
                var stageText = localization.LocaleResolver.GetString(gameTime.StageText);
                // The GameTimeText format takes three arguments: the localized year, month and
                // stage texts from GameTime.
                titleText += string.Format(gameTimeTextLocale, yearText, monthText, stageText);

                // TimeTick is read as DateTime ticks (100 ns units) and shown as year/month/day
                // with 24-hour time.
                var dateTime = new System.DateTime((long)data.TimeTick);
                timeText = dateTime.ToString("yyyy/MM/dd HH:mm:ss");
            }
            else
            {
                // With no data, the time texts are set to the empty string.
                titleText = localization.LocaleResolver.GetString("System/NoData");
            }

            foreach (Text text in this._titleText)
            {
                text.text = titleText;
            }
            foreach (Text text in this._timeText)
            {
                text.text = timeText;
            }
        }

        #region UI

        public void DeleteButtonClick()
        {
            LoadGamePanel.Instance.OpenDeletePanel(this._slot);
        }

        public void OnTitleClick()
        {
            // An empty slot ignores clicks.
            if (this._currentData != null)
            {
                if (this._notLoadDemo)
                {
                    if (this._currentData.GameSave.IsDemo)
                    {
                        return;
                    }
                }
                
                // The order matters: the slot is set and music stopped before loading, and
                // CurrentScene is read only after AutoLoadGameData has run.
                SaveSystem.Instance.SetSlot(this._currentData.Slot);
                SoundManager.Instance.StopMusic();
                SaveSystem.Instance.AutoLoadGameData(this._slot);

                var scene = PlayerStatManagerData.Instance.CurrentScene;
                // Missions are re-checked only when the scene is Story or Free; both branches make
                // the same call.
                if (scene == "Story")
                {
                    MissionManagerData.Instance.UpdateCheckMissions();
                }
                else if (scene == "Free")
                {
                    MissionManagerData.Instance.UpdateCheckMissions();
                }

                SceneController.Instance.LoadCurrentScene();
            }
        }

        #endregion
    }
}
