/*
 * Drives the library screen and its four tabs: endings, deaths, achievements and legends.
 * OnPanelOpen fills each list from LibrarySystem and updates the progress counters and award bars.
 * It builds item panels from prefabs on the first open and refreshes the existing ones after that.
 * Opening a detail view (ending playback, legend story, export result or backup result) disables
 * the tab buttons and close input and stores the current UI selection. The matching close method
 * re-enables them and restores that selection. The legend story and export actions both read the
 * legend slot that was clicked last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class LibraryPanel : MonoBehaviour
    {
        [SerializeField]
        private ButtonNavigationInputAction _navigateButton = null!;

        [SerializeField]
        private Selectable _defaultSelected = null!;

        [SerializeField]
        private Button _closeButton = null!;

        [SerializeField]
        private InputButton _inputCloseButton = null!;

        [SerializeField]
        private Button[] _interactableButtons = null!;

        [SerializeField]
        private Button _endButton = null!;

        [SerializeField]
        private Button _deadButton = null!;

        [SerializeField]
        private Button _achievementButton = null!;

        [SerializeField]
        private Button _legendButton = null!;

        [SerializeField]
        private CommonPanel _endPanel = null!;

        [SerializeField]
        private CommonPanel _deadPanel = null!;

        [SerializeField]
        private CommonPanel _achievementPanel = null!;

        [SerializeField]
        private CommonPanel _legendPanel = null!;

        [SerializeField]
        private Text _endProcessText = null!;

        [SerializeField]
        private Text _deadProcessText = null!;

        [SerializeField]
        private Image _endProcessBar = null!;

        [SerializeField]
        private Image _deadProcessBar = null!;

        [SerializeField]
        private GameObject _legendDetailObj = null!;

        [SerializeField]
        private Image _legendDetailPicture = null!;

        [SerializeField]
        private Text _legendDetaillName = null!;

        [SerializeField]
        private Text _legendDetailTime = null!;

        [SerializeField]
        private LegendStoryPanel _legendStoryPanel = null!;

        [SerializeField]
        private LibraryAwardData _endAwardData = null!;

        [SerializeField]
        private LibraryAwardData _deadAwardData = null!;

        [SerializeField]
        private Transform _deadPanelTransform = null!;

        [SerializeField]
        private Transform _endGamePanelTransform = null!;

        [SerializeField]
        private Transform _achievementGamePanelTransform = null!;

        [SerializeField]
        private Transform _legendPanelTransform = null!;

        [SerializeField]
        private GameObject _deadPrefab = null!;

        [SerializeField]
        private GameObject _endPrefab = null!;

        [SerializeField]
        private GameObject _achievementPrefab = null!;

        [SerializeField]
        private CommonPanel _commonPanel = null!;

        [SerializeField]
        private EndGamePanel _endGamePanel = null!;

        [SerializeField]
        private Text _exportText = null!;

        [SerializeField]
        private GameObject _exportPanel = null!;

        [SerializeField]
        private GameObject _fatePanel = null!;

        [SerializeField]
        private GameObject _backupPanel = null!;

        /// <summary>
        /// Handles to coroutines started for the ending playback and the legend story.
        /// CloseButtonClick sets them back to null.
        /// </summary>
        private Coroutine? _showEndGameCoroutine;

        private Coroutine? _showLegendStoryCoroutine;

        /// <summary>
        /// Set by OnLegendSlotClickHandler and read by OpenLegendStoryPanel and PrintLegendStory.
        /// Before any click it is 0.
        /// </summary>
        private int _currentLegendSlot;

        /// <summary>
        /// Selection saved by SaveCurrentSelectedObject when a detail view opens, and restored by
        /// SetSelectedObject when it closes.
        /// </summary>
        private GameObject? _currentSelectedObject;

        private void Awake()
        {
            _closeButton.onClick.AddListener(CloseButtonClick);
        }

        private void Start()
        {
            // The screen starts on the endings tab.
            OpenEndPanel();
            _exportPanel.SetActive(false);
            _backupPanel.SetActive(false);
        }

        public void OpenEndPanel()
        {
            _endPanel.Show(true);
            _deadPanel.Show(false);
            _achievementPanel.Show(false);
            _legendPanel.Show(false);
            // The fate panel shows on every tab except legends, which turns it off.
            _fatePanel.SetActive(true);
        }

        public void OnEndPanelOpen()
        {
            // Only the endings and legends tabs move the selection to their first entry. The death
            // and achievement tabs clear the selection instead.
            SelectFirstButton(_endGamePanelTransform);
        }

        public void OnDeadPanelOpen()
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        public void OnAchievementPanelOpen()
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        public void OnLegendPanelOpen()
        {
            SelectFirstButton(_legendPanelTransform);
        }

        public void OpenDeadPanel()
        {
            _endPanel.Show(false);
            _deadPanel.Show(true);
            _achievementPanel.Show(false);
            _legendPanel.Show(false);
            _fatePanel.SetActive(true);
        }

        public void OpenAchivementPanel()
        {
            _endPanel.Show(false);
            _deadPanel.Show(false);
            _achievementPanel.Show(true);
            _legendPanel.Show(false);
            _fatePanel.SetActive(true);
            // Each time the achievements tab opens, every reached achievement is pushed to
            // SaveSystem again.
            SyncAchievement();
        }

        public void OpenLegendPanel()
        {
            _endPanel.Show(false);
            _deadPanel.Show(false);
            _achievementPanel.Show(false);
            _legendPanel.Show(true);
            _legendDetailObj.SetActive(false);
            _fatePanel.SetActive(false);
        }

        private void CloseButtonClick()
        {
            _commonPanel.Show(false);
            if (_showEndGameCoroutine != null)
            {
                _showEndGameCoroutine = null;
            }

            if (_showLegendStoryCoroutine != null)
            {
                _showLegendStoryCoroutine = null;
            }
        }

        public void OnPanelOpen()
        {
            // Resets the tab navigation to its first button before selecting the default control.
            _navigateButton.ClickFirstButton();
            _defaultSelected.Select();
            LibrarySystem libraryData = LibrarySystem.Instance;
            // The containers are empty on the first open, so entries are created from the prefabs.
            // On later opens the existing children are refreshed.
            UpdatePanel(_deadPanelTransform, _deadPrefab, libraryData.Dead.List);
            UpdatePanel(_endGamePanelTransform, _endPrefab, libraryData.EndGame.List);
            UpdatePanel(_achievementGamePanelTransform, _achievementPrefab, libraryData.Achievement.List);
            UpdateAchieveNumber(_endProcessText, libraryData.EndGame);
            UpdateAchieveNumber(_deadProcessText, libraryData.Dead);
            UpdateAwardProcressBar(_endProcessBar, _endAwardData);
            UpdateAwardProcressBar(_deadProcessBar, _deadAwardData);

            // Selection lands on the first ending, which matches the endings tab that OpenEndPanel
            // shows.
            SelectFirstButton(_endGamePanelTransform);

            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifyPanelOpen(this);
        }

        private void DisplayAchievement()
        {
            LibrarySystem library = LibrarySystem.Instance;
            SaveSystem save = SaveSystem.Instance;

            foreach (LibraryItemData achievement in library.Achievement.List)
            {
                save.DisplayAchivement(achievement.name);
            }
        }

        /// <summary>
        /// Disables the close input and tab buttons and clears the selection before playback.
        /// OpenEndGamePanel undoes all three when the ending panel finishes.
        /// </summary>
        public void OnEndGameItemClick(LibraryItemData data)
        {
            _inputCloseButton.SetActive(false);
            InteractableButtons(false);
            SaveCurrentSelectedObject();
            // The ending is identified by the asset name of its item data.
            string key = data.name;
            _showEndGameCoroutine = StartCoroutine(OpenEndGamePanel(key));
        }

        public void OnLegendSlotClickHandler(int slot)
        {
            _currentLegendSlot = slot;
            LegendSave data = SaveSystem.Instance.GetLegendSaveData(slot);

            // An empty slot hides the detail view instead of showing stale data from an earlier
            // slot.
            if (data == null)
            {
                _legendDetailObj.SetActive(false);
                return;
            }

            string endingKey = data.EndKey;

            // A saved ending key that has no matching ending also hides the detail view.
            LibraryItemData ending = LibrarySystem.Instance.EndGame.Get(endingKey);

            if (ending == null)
            {
                _legendDetailObj.SetActive(false);
                return;
            }

            _legendDetaillName.text = LocalizationManager.Instance.LocaleResolver.GetString(ending.GetTitleKey());
            _legendDetailPicture.sprite = ending.Picture;

            // TimeTick is read as DateTime ticks and shown as year/month/day hour:minute.
            DateTime time = new DateTime(data.TimeTick);
            _legendDetailTime.text = time.ToString("yyyy/MM/dd HH:mm");
            _legendDetailObj.SetActive(true);
        }

        public void OpenLegendStoryPanel()
        {
            LegendSave data = SaveSystem.Instance.GetLegendSaveData(_currentLegendSlot);

            if (data == null)
            {
                return;
            }

            _inputCloseButton.SetActive(false);
            SaveCurrentSelectedObject();
            InteractableButtons(false);
            // The story panel fades in by itself. CloseLegendStoryPanel closes it and restores
            // buttons and selection.
            _showLegendStoryCoroutine = StartCoroutine(_legendStoryPanel.Open(data));
        }

        public void PrintLegendStory()
        {
            LegendSave data = SaveSystem.Instance.GetLegendSaveData(_currentLegendSlot);

            if (data == null)
            {
                return;
            }

            _inputCloseButton.SetActive(false);
            InteractableButtons(false);
            SaveCurrentSelectedObject();

            // The timestamp runs to the second, giving files such as LOM_Legend_yyyyMMddHHmmss.txt
            // inside the Legend folder under persistentDataPath.
            string fileName = "LOM_Legend_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
            string filePath = Path.Combine(Application.persistentDataPath, "Legend", fileName);
            LocalizationManager localization = LocalizationManager.Instance;
            SaveSystem saveSystem = SaveSystem.Instance;

            saveSystem.CreateDir(filePath);
            
            // An existing file with the same name is left as it is, and the success message below
            // is still shown.
            if (!File.Exists(filePath))
            {

                using (StreamWriter writer = File.CreateText(filePath))
                {
                    // Writes the same localized lines as LegendStoryPanel, one per line, and skips
                    // keys that resolve to empty.
                    foreach (StorySave story in data.Story)
                    {
                        string keyValue = "LegendInfo/" + story.Key;
                        string result = localization.LocaleResolver.GetString(keyValue);

                        if (!string.IsNullOrEmpty(result))
                        {
                            writer.WriteLine(result);
                        }
                    }
                }
            }

            // The message shows only the file name, filled into {0} of System/ExportSuccess.
            string text = string.Format(
                localization.LocaleResolver.GetString("System/ExportSuccess"),
                fileName
            );
            _exportText.text = text;
            // The export panel stays open, with buttons disabled, until CloseExportPanel runs.
            _exportPanel.SetActive(true);
        }

        public void CloseLegendStoryPanel()
        {
            _legendStoryPanel.ClosePanel();
            _inputCloseButton.SetActive(true);
            InteractableButtons(true);
            SetSelectedObject();
        }

        public void CloseExportPanel()
        {
            _exportPanel.SetActive(false);
            _inputCloseButton.SetActive(true);
            InteractableButtons(true);
            SetSelectedObject();
        }

        public void CloseBackupPanel()
        {
            _backupPanel.SetActive(false);
            _inputCloseButton.SetActive(true);
            InteractableButtons(true);
            SetSelectedObject();
        }

        /// <summary>
        /// On success the backup panel opens and the tab buttons are disabled until
        /// CloseBackupPanel. If the backup throws, the exception is only logged and no panel opens.
        /// </summary>
        public void BackupLibraryData()
        {
            try
            {
                SaveSystem.Instance.BackupLibraryData();
                _backupPanel.SetActive(true);
                InteractableButtons(false);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Waits for the ending panel's own coroutine to finish, then restores the close input,
        /// buttons and selection.
        /// </summary>
        private IEnumerator OpenEndGamePanel(string key)
        {
            yield return _endGamePanel.Open(key);
            _inputCloseButton.SetActive(true);
            InteractableButtons(true);
            SetSelectedObject();
        }

        /// <summary>
        /// Children that already exist are assumed to match the list and are only refreshed.
        /// Otherwise one entry is created per item with a 1-based index, so a list of three gets 1,
        /// 2 and 3. Every child must carry a LibraryItemPanel.
        /// </summary>
        private void UpdatePanel(Transform container, GameObject prefab, List<LibraryItemData> list)
        {
            if (container.childCount > 0)
            {
                foreach (Transform child in container)
                {
                    child.GetComponent<LibraryItemPanel>().UpdateData();
                }
            }
            else
            {
                for (int i = 0; i < list.Count; i++)
                {
                    LibraryItemData item = list[i];
                    GameObject obj = Instantiate(prefab, container);
                    LibraryItemPanel panel = obj.GetComponent<LibraryItemPanel>();
                    panel.Setup(item, i + 1);
                }
            }
        }

        /// <summary>
        /// Selects the container's first child, which must carry a Selectable. An empty container
        /// leaves the selection unchanged.
        /// </summary>
        private void SelectFirstButton(Transform container)
        {
            if (container.childCount == 0)
            {
                return;
            }

            if (container.childCount > 0)
            {
                container.GetChild(0).GetComponent<Selectable>().Select();
            }
        }

        /// <summary>
        /// Shows reached over total. For example, 4 reached out of 10 items reads "4/10".
        /// </summary>
        private void UpdateAchieveNumber(Text text, LibraryItemCollection list)
        {
            int total = list.List.Count;
            int achieve = list.GetAchieveCount();

            text.text = string.Format("{0}/{1}", achieve, total);
        }

        /// <summary>
        /// The fill is the reached count divided by the award data's Max. For example, 3 reached
        /// with a Max of 12 gives 0.25. The 1.0f factor forces floating-point division.
        /// </summary>
        private void UpdateAwardProcressBar(Image bar, LibraryAwardData data)
        {
            int total = data.Max;
            int achieve = data.Data.GetAchieveCount();
            bar.fillAmount = achieve * 1.0f / total;
        }

        private void SyncAchievement()
        {
            LibrarySystem library = LibrarySystem.Instance;
            SaveSystem save = SaveSystem.Instance;

            foreach (LibraryItemData achievement in library.Achievement.List)
            {
                if (achievement.Count > 0)
                {
                    save.SetAchivement(achievement.name);
                }
            }
        }

        private void InteractableButtons(bool interactable)
        {
            foreach (Button button in _interactableButtons)
            {
                button.interactable = interactable;
            }
        }

        /// <summary>
        /// Clearing the selection after storing it leaves no list entry focused while the detail
        /// view is open.
        /// </summary>
        private void SaveCurrentSelectedObject()
        {
            _currentSelectedObject = EventSystem.current.currentSelectedGameObject;
            EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// Restores the saved selection and tells the accessibility runtime that the selection
        /// changed.
        /// </summary>
        private void SetSelectedObject()
        {
            EventSystem.current.SetSelectedGameObject(_currentSelectedObject);
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.NotifySelection(this);
        }
    }
}
