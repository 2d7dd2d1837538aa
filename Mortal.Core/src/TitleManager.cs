/*
 * Runs the title screen. On start it restarts the title music, waits for SceneController to close
 * the loading scene, then shows the companion figure chosen by the save system. Its public entry
 * points set up state in SaveSystem and PlayerStatManagerData before asking SceneController to
 * switch scenes, so that data is in place first. Panels are shown or hidden through CanvasGroup
 * alpha, interactivity and raycast blocking. The root menu buttons are turned off while some
 * panels are open, and AccessibilityRuntime is told of each menu or sub-panel change.
 */
using System.Collections;
using DG.Tweening;
using Mortal.Core;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using LegendOfMortalAccessibilityMod;

namespace Mortal.Core
{
    public class TitleManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake with no check; a later instance replaces an earlier one.
        /// </summary>
        public static TitleManager Instance { get; private set; }

        [Header("面板")]
        [SerializeField] private MusicData _musicData;

        [SerializeField, Label("儲存進度面板")] private CommonPanel _slotPanel;

        [SerializeField, Label("刪除確認")] private CanvasGroup _deletePanel;

        [SerializeField, Label("自動記錄槽")] private AutoSaveSlotPanel _autoSaveSlot;

        [SerializeField, Label("系統設定")] private CommonPanel _systemSettingPanel;

        [SerializeField, Label("講經堂面板")] private CommonPanel _libraryPanel;

        [SerializeField, Label("踢人俠")] private GameObject _kickMan;

        /// <summary>
        /// Root menu buttons, switched on and off together by InteractableButtons.
        /// </summary>
        [SerializeField] private Button[] _buttons;

        [Header("按鈕")]
        [SerializeField, Label("啟程按鈕")] private Button _startButton;

        [SerializeField, Label("環境設定按鈕")] private Button _systemSettingButton;

        [SerializeField, Label("講經堂按鈕")] private Button _libraryButton;

        [SerializeField, Label("取消刪除按鈕")] private Button _cancelDeleteButton;

        [Header("測試")]
        [SerializeField, Label("測試章節")] private CanvasGroup _chapter;

        [SerializeField, Label("測試任務")] private CanvasGroup _missions;

        [SerializeField, Label("測試決鬥")] private CanvasGroup _combat;

        [SerializeField, Label("測試面板")] private CanvasGroup _testPanel;

        [SerializeField, Label("Preview面板")] private CanvasGroup _previewPanel;

        [SerializeField, Label("測試腳本名稱")] private InputField _scriptTestInput;

        [SerializeField, Label("戰役關卡")] private InputField _battleKey;

        [SerializeField, Label("決鬥關卡")] private InputField _combatKey;

        [SerializeField] private TextAsset _linkAsset;

        [Header("標題伙伴")]
        [SerializeField, Label("主角")] private GameObject _titlePlayer;

        [SerializeField, Label("小師妹")] private GameObject _titleSister;

        [SerializeField, Label("大師兄")] private GameObject _titleBrother1;

        [SerializeField, Label("葉雲裳")] private GameObject _titleGirl2;

        [SerializeField, Label("夏侯蘭")] private GameObject _titleGirl5;

        [SerializeField, Label("龍湘")] private GameObject _titleGirl8;

        [SerializeField, Label("小梅")] private GameObject _titleGirl3;

        [SerializeField, Label("小竹")] private GameObject _titleGirl6;

        private string _currentDeleteSlot;

        private GameObject _currentSelectableObject;

        private void Awake()
        {
            Instance = this;

            // All test and confirmation panels start hidden, whatever state they were saved with
            // in the scene.
            ShowPanel(_chapter, false);
            ShowPanel(_missions, false);
            ShowPanel(_combat, false);
            ShowPanel(_testPanel, false);
            ShowPanel(_deletePanel, false);
            ShowPanel(_previewPanel, false);
        }

        private IEnumerator Start()
        {
            // StopMusic clears the remembered track, so PlayMusic posts the title music here even
            // if that track was already playing.
            SoundManager.Instance.StopMusic();
            SoundManager.Instance.PlayMusic(_musicData.Key);
            // The companion figures are set only after the loading overlay has been unloaded.
            yield return SceneController.Instance.UnloadLoading();

            HidePartner();
            DisplayPartner();
        }

        private void Update()
        {
            AccessibilityRuntime.TickPanelNavigation();
        }

        private void HidePartner()
        {
            // Hides every companion figure except the player figure, which only partner value 6
            // hides.
            _titleSister.SetActive(false);
            _titleBrother1.SetActive(false);
            _titleGirl2.SetActive(false);
            _titleGirl5.SetActive(false);
            _titleGirl8.SetActive(false);
            _titleGirl3.SetActive(false);
            _titleGirl6.SetActive(false);
        }

        private void DisplayPartner()
        {
            // TitlePartner picks one figure, and values not listed, such as 0 or 4, leave every
            // companion hidden. Value 6 also hides the player figure, so only that companion
            // remains on screen.
            switch (SaveSystem.Instance.TitlePartner)
            {
                case 1:
                    _titleSister.SetActive(true);
                    break;
                case 2:
                    _titleGirl8.SetActive(true);
                    break;
                case 3:
                    _titleGirl2.SetActive(true);
                    break;
                case 5:
                    _titleGirl5.SetActive(true);
                    break;
                case 20:
                    _titleBrother1.SetActive(true);
                    break;
                case 6:
                    _titlePlayer.SetActive(false);
                    _titleGirl3.SetActive(true);
                    break;
                case 8:
                    _titleGirl6.SetActive(true);
                    break;
            }
        }

        public void NewGame()
        {
            // New save data is created before the switch, so the story scene starts from fresh
            // data.
            SaveSystem.Instance.NewGameData();
            SceneController.Instance.LoadStory();
        }

        public void LoadGame()
        {
            // Loads save data and checks missions again before LoadCurrentScene opens the scene
            // name that PlayerStatManagerData then holds.
            SaveSystem.Instance.LoadGameData();
            MissionManagerData.Instance.UpdateCheckMissions();
            SceneController.Instance.LoadCurrentScene();
        }

        public void ContinueGame()
        {
            // Works like LoadGame but reads the save stored under the auto key.
            SaveSystem.Instance.AutoLoadGameData("auto");
            MissionManagerData.Instance.UpdateCheckMissions();
            SceneController.Instance.LoadCurrentScene();
        }

        public void OnSelectStart()
        {
            // OnSelectStart and SelectStartButton both move UI selection to the Start button;
            // OnPanelClose uses OnSelectStart.
            _startButton.Select();
        }

        public void OnSelectSystemSetting()
        {
            _systemSettingButton.Select();
        }

        public void OnSelectLibrary()
        {
            _libraryButton.Select();
        }

        public void ScriptTest()
        {
            // An empty script name is ignored; otherwise the story scene opens with that script
            // set.
            string scriptName = _scriptTestInput.text;
            if (string.IsNullOrEmpty(scriptName))
            {
                return;
            }
            PlayerStatManagerData.Instance.SetStoryScript(scriptName);
            SceneController.Instance.LoadStory();
        }

        public void Exercise()
        {
            // Exercise, Combat and Free load scenes by a fixed name through LoadNewScene, which
            // always unloads the active scene first.
            SceneController.Instance.LoadNewScene("Exercise");
        }

        public void Combat()
        {
            SceneController.Instance.LoadNewScene("Combat");
        }

        public void Free()
        {
            SceneController.Instance.LoadNewScene("Free");
        }

        public void Battle1()
        {
            // Fixed test setup: scene key 0000, every battle skill turned on and four fixed skills
            // in slots 1 to 4. Battle2 differs only in its key.
            PlayerStatManagerData.Instance.SetSceneKey("0000");
            PlayerStatManagerData.Instance.SetAllBattleSkillActive(true);
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(1, "brother1");
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(2, "sister1_1");
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(3, "brother4");
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(4, "player_1");
            SceneController.Instance.LoadBattle();
        }

        public void Battle2()
        {
            PlayerStatManagerData.Instance.SetSceneKey("0000_2");
            PlayerStatManagerData.Instance.SetAllBattleSkillActive(true);
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(1, "brother1");
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(2, "sister1_1");
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(3, "brother4");
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(4, "player_1");
            SceneController.Instance.LoadBattle();
        }

        public void BattleTest()
        {
            // Uses the typed key as it stands and records Title as the next scene, so a later
            // LoadNextScene comes back here.
            PlayerStatManagerData.Instance.SetSceneKey(_battleKey.text);
            PlayerStatManagerData.Instance.SetNextScene("Title");
            SceneController.Instance.LoadBattle();
        }

        public void CombatTest()
        {
            // Same as BattleTest, but for the combat scene and its own key field.
            PlayerStatManagerData.Instance.SetSceneKey(_combatKey.text);
            PlayerStatManagerData.Instance.SetNextScene("Title");
            SceneController.Instance.LoadCombat();
        }

        public void GameOver(string key)
        {
            // Stores the key in PlayerStatManagerData before the scene switch.
            PlayerStatManagerData.Instance.SetSceneKey(key);
            SceneController.Instance.LoadGameOver();
        }

        public void End(string key)
        {
            PlayerStatManagerData.Instance.SetSceneKey(key);
            SceneController.Instance.LoadEnd();
        }

        /// <summary>
        /// Switches scenes without setting a scene key.
        /// </summary>
        public void DemoEnd()
        {
            SceneController.Instance.LoadDemoEnd();
        }

        public void Chapter()
        {
            // The chapter, mission and combat test panels only change visibility; they do not call
            // OnPanelOpen.
            ShowPanel(_chapter, true);
        }

        public void CloseChapter()
        {
            ShowPanel(_chapter, false);
        }

        public void Mission()
        {
            ShowPanel(_missions, true);
        }

        public void CloseMission()
        {
            ShowPanel(_missions, false);
        }

        public void OpenCombat()
        {
            ShowPanel(_combat, true);
        }

        public void CloseCombat()
        {
            ShowPanel(_combat, false);
        }

        public void OpenTestPanel()
        {
            // Both test panels force save slot 001 and load it before opening.
            SaveSystem.Instance.SetSlot("001");
            SaveSystem.Instance.LoadGameData();
            ShowPanel(_testPanel, true);
        }

        public void OpenPreviewPanel()
        {
            SaveSystem.Instance.SetSlot("001");
            SaveSystem.Instance.LoadGameData();
            ShowPanel(_previewPanel, true);
        }

        public void CloseTestPanel()
        {
            ShowPanel(_testPanel, false);
        }

        public void ClosePreviewPanel()
        {
            ShowPanel(_previewPanel, false);
        }

        public void OnPanelOpen()
        {
            // Turns off the root buttons while a panel is open. OnPanelClose turns them back on,
            // hands the root menu back to AccessibilityRuntime and selects Start again.
            InteractableButtons(false);
            AccessibilityRuntime.NotifyRootMenuInactive();
        }

        public void OnPanelClose()
        {
            InteractableButtons(true);
            AccessibilityRuntime.NotifyRootMenuActive(this);
            OnSelectStart();
        }

        public void TestCombat(string key)
        {
            // Does nothing unless Debug.isDebugBuild is true.
            if (Debug.isDebugBuild)
            {
                PlayerStatManagerData.Instance.SetSceneKey(key);
                PlayerStatManagerData.Instance.SetNextScene("Title");
                SceneController.Instance.LoadCombat();
            }
        }

        public void TestBattle(string key)
        {
            // Same setup as Battle1 with a key given by the caller, plus Title as the next scene.
            PlayerStatManagerData.Instance.SetSceneKey(key);
            PlayerStatManagerData.Instance.SetAllBattleSkillActive(true);
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(1, "brother1");
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(2, "sister1_1");
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(3, "brother4");
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(4, "player_1");
            PlayerStatManagerData.Instance.SetNextScene("Title");
            SceneController.Instance.LoadBattle();
        }

        public void TestStory(string key)
        {
            PlayerStatManagerData.Instance.SetStoryScript(key);
            SceneController.Instance.LoadStory();
        }

        public void TestStoryVFX()
        {
            // VFX preview scenes open by a fixed name and are not in SceneController's overlay
            // list, so they switch without the Loading1 scene.
            SceneController.Instance.LoadNewScene("VFX_Story");
        }

        public void TestBattleVFX()
        {
            SceneController.Instance.LoadNewScene("VFX_Battle");
        }

        public void TestCombatVFX()
        {
            SceneController.Instance.LoadNewScene("VFX_Combat");
        }

        public void OpenSlot()
        {
            // Unlike OnPanelOpen, opening the slot panel leaves the root buttons usable and only
            // notifies AccessibilityRuntime.
            _slotPanel.Show(true);
            AccessibilityRuntime.NotifyRootMenuInactive();
        }

        public void CloseSlot()
        {
            _slotPanel.Show(false);
            AccessibilityRuntime.NotifyRootMenuActive(this);
        }

        public void ShowSystemSettingPanel(bool show)
        {
            // The same show flag goes to AccessibilityRuntime, so both opening and closing are
            // reported.
            _systemSettingPanel.Show(show);
            AccessibilityRuntime.NotifyTitleSubPanelState(show);
        }

        public void ShowLibraryPanel(bool show)
        {
            _libraryPanel.Show(show);
            AccessibilityRuntime.NotifyTitleSubPanelState(show);
        }

        public void StartActGame()
        {
            // Uses the separate act1 slot and its own new-game data before entering the story.
            SaveSystem.Instance.SetSlot("act1");
            SaveSystem.Instance.NewActGameData();
            SceneController.Instance.LoadStory();
        }

        private void ShowPanel(CanvasGroup canvasGroup, bool enable)
        {
            // Hiding sets alpha to 0 and turns off interaction and raycast blocking, so the
            // GameObject stays active and its scripts keep running.
            canvasGroup.alpha = enable ? 1 : 0;
            canvasGroup.interactable = enable;
            canvasGroup.blocksRaycasts = enable;
        }

        public void ExitGame()
        {
            Application.Quit();
        }

        public void LoadEmptyScene()
        {
            // EmptyScene also switches without the loading overlay.
            SceneController.Instance.LoadNewScene("EmptyScene");
        }

        public void OpenLinkUrl()
        {
            // The URL is the text of the linked TextAsset.
            Application.OpenURL(_linkAsset.text);
        }

        public void InteractableButtons(bool interactable)
        {
            foreach (var button in _buttons)
            {
                button.interactable = interactable;
            }
        }

        public void SelectStartButton()
        {
            _startButton.Select();
        }

        public void SelectSystemSettingButton()
        {
            _systemSettingButton.Select();
        }

        public void SelectLibraryButton()
        {
            _libraryButton.Select();
        }

        public void Pinball()
        {
            // Pinball goes through SceneController, which shows the loading overlay for it.
            SceneController.Instance.LoadPinball();
        }

        public void LoadGameAct()
        {
            // Looks up the auto_battle save and switches to the slot it records. It then stops the
            // music, loads that auto save and reopens its current scene.
            string slotPerfix = "auto_battle";
            AutoGameSave autoGameSave = SaveSystem.Instance.GetAutoSaveData(slotPerfix);
            SaveSystem.Instance.SetSlot(autoGameSave.Slot);
            SoundManager.Instance.StopMusic();
            SaveSystem.Instance.AutoLoadGameData(slotPerfix);
            SceneController.Instance.LoadCurrentScene();
        }
    }
}
