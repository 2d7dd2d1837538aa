/*
 * Drives the title screen. On load it hides the chapter, mission, combat, test, delete and preview
 * groups and restarts the title music. After SceneController.UnloadLoading finishes, it shows the
 * one title partner chosen by SaveSystem. Its public methods are button targets that start, load
 * or continue a game, open and close panels, or jump to story, battle, combat and effect scenes
 * for testing. Each scene change goes through SceneController after PlayerStatManagerData or
 * SaveSystem has been given the key, script, skills or slot it needs. Panel changes also report to
 * AccessibilityRuntime.
 */
using System.Collections;
using System.Collections.Generic;
using LegendOfMortalAccessibilityMod;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace Mortal.Core
{
    public class TitleManager : MonoBehaviour
    {
        /// <summary>
        /// Its Key is handed to SoundManager in Start after any playing music is stopped.
        /// </summary>
        [Header("面板")]
        [SerializeField]
        private MusicData _musicData = null;
        

        [SerializeField, Label("儲存進度面板")]
        private CommonPanel _slotPanel = null;

        [SerializeField, Label("刪除確認")]
        private CanvasGroup _deletePanel = null;

        [SerializeField, Label("自動記錄槽")]
        private AutoSaveSlotPanel _autoSaveSlot = null;

        [SerializeField, Label("系統設定")]
        private CommonPanel _systemSettingPanel = null;

        [SerializeField, Label("講經堂面板")]
        private CommonPanel _libraryPanel = null;

        [SerializeField, Label("踢人俠")]
        private GameObject _kickMan = null;

        /// <summary>
        /// Root menu buttons that InteractableButtons switches on and off together. Null entries
        /// are skipped there.
        /// </summary>
        [SerializeField]
        private Button[] _buttons = null;

        [Header("按鈕")]
        [SerializeField, Label("啟程按鈕")]
        private Button _startButton = null;

        [SerializeField, Label("環境設定按鈕")]
        private Button _systemSettingButton = null;

        [SerializeField, Label("講經堂按鈕")]
        private Button _libraryButton = null;

        [SerializeField, Label("取消刪除按鈕")]
        private Button _cancelDeleteButton = null;
        

        [Header("測試")]

        [SerializeField, Label("測試章節")]
        private CanvasGroup _chapter = null;

        [SerializeField, Label("測試任務")]
        private CanvasGroup _missions = null;

        [SerializeField, Label("測試決鬥")]
        private CanvasGroup _combat = null;

        [SerializeField, Label("測試面板")]
        private CanvasGroup _testPanel = null;

        [SerializeField, Label("Preview面板")]
        private CanvasGroup _previewPanel = null;

        [SerializeField, Label("測試腳本名稱")]
        private InputField _scriptTestInput = null;

        [SerializeField, Label("戰役關卡")]
        private InputField _battleKey = null;

        [SerializeField, Label("決鬥關卡")]
        private InputField _combatKey = null;

        [SerializeField]
        private TextAsset _linkAsset = null;

        

        /// <summary>
        /// At most one of these five is shown at a time. Start deactivates all of them, then
        /// DisplayPartner activates the one matching SaveSystem.TitlePartner.
        /// </summary>
        [Header("標題伙伴")]
        [SerializeField, Label("小師妹")]
        private GameObject _titleSister = null;

        [SerializeField, Label("大師兄")]
        private GameObject _titleBrother1 = null;

        [SerializeField, Label("葉雲裳")]
        private GameObject _titleGirl2 = null;

        [SerializeField, Label("夏侯蘭")]
        private GameObject _titleGirl5 = null;

        [SerializeField, Label("龍湘")]
        private GameObject _titleGirl8 = null;

        private string _currentDeleteSlot;
        private GameObject _currentSelectableObject;

        /// <summary>
        /// 目前實例
        /// </summary>
        public static TitleManager Instance { get; private set; }

        /// <summary>
        /// Instance is set in Awake, so other objects reading TitleManager.Instance in their Start
        /// find it; a newer TitleManager replaces an older one. The groups are hidden through
        /// ShowPanel, so besides turning invisible they also stop taking clicks.
        /// </summary>
        void Awake()
        {
            Instance = this;

            ShowPanel(_chapter, false);
            ShowPanel(_missions, false);
            ShowPanel(_combat, false);
            ShowPanel(_testPanel, false);
            ShowPanel(_deletePanel, false);
            ShowPanel(_previewPanel, false);
        }

        /// <summary>
        /// Unity runs Start as a coroutine because it returns IEnumerator. Partners change only
        /// after UnloadLoading completes. HidePartner runs before DisplayPartner so a partner left
        /// active in the scene does not stay visible next to the chosen one.
        /// </summary>
        IEnumerator Start()
        {
            SoundManager.Instance.StopMusic();
            SoundManager.Instance.PlayMusic(_musicData.Key);
            yield return SceneController.Instance.UnloadLoading();
            HidePartner();
            DisplayPartner();
        }

        /// <summary>
        /// Lets AccessibilityRuntime tick its panel navigation once per frame.
        /// </summary>
        private void Update()
        {
            AccessibilityRuntime.TickPanelNavigation();
        }

        private void HidePartner()
        {
            _titleSister.SetActive(false);
            _titleBrother1.SetActive(false);
            _titleGirl2.SetActive(false);
            _titleGirl5.SetActive(false);
            _titleGirl8.SetActive(false);
        }

        /// <summary>
        /// Maps the saved partner number to one object. Case 4 and any number not listed leave
        /// every partner hidden. The numbers do not follow field order: 2 shows _titleGirl8 and 3
        /// shows _titleGirl2.
        /// </summary>
        private void DisplayPartner()
        {
            switch(SaveSystem.Instance.TitlePartner)
            {
                case 1:
                    _titleSister.SetActive(true);
                    break;

                case 20:
                    _titleBrother1.SetActive(true);
                    break;

                case 2:
                    _titleGirl8.SetActive(true);
                    break;

                case 3:
                    _titleGirl2.SetActive(true);
                    break;

                case 4:
                    break;

                case 5:
                    _titleGirl5.SetActive(true);
                    break;
            }
        }
        
        /// <summary>
        /// New save data is created before LoadStory, so it exists before the scene switch starts.
        /// </summary>
        public void NewGame()
        {
            SaveSystem.Instance.NewGameData();
            SceneController.Instance.LoadStory();
        }

        /// <summary>
        /// Loads the slot SaveSystem currently holds; no slot is chosen here. Missions are
        /// rechecked after the load and before the scene change.
        /// </summary>
        public void LoadGame()
        {
            SaveSystem.Instance.LoadGameData();
            MissionManagerData.Instance.UpdateCheckMissions();
            SceneController.Instance.LoadCurrentScene();
        }

        /// <summary>
        /// Same order of calls as LoadGame, but it reads from AutoLoadGameData with the key "auto"
        /// instead of the selected slot.
        /// </summary>
        public void ContinueGame()
        {
            SaveSystem.Instance.AutoLoadGameData("auto");
            MissionManagerData.Instance.UpdateCheckMissions();
            SceneController.Instance.LoadCurrentScene();
        }

        public void OnSelectStart()
        {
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

        /// <summary>
        /// Empty input does nothing. Otherwise the typed key becomes the story script before the
        /// story scene loads.
        /// </summary>
        public void ScriptTest()
        {
            string scriptKey = _scriptTestInput.text;
            if (string.IsNullOrEmpty(scriptKey)) { return; }
            PlayerStatManagerData.Instance.SetStoryScript(scriptKey);
            SceneController.Instance.LoadStory();
        }

        public void Exercise()
        {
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

        /// <summary>
        /// Fixed test setup with scene key "0000". Every battle skill is made active and slots 1 to
        /// 4 get preset skill keys before the battle scene loads. Battle2 and TestBattle fill the
        /// same four slots the same way.
        /// </summary>
        public void Battle1()
        {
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

        /// <summary>
        /// Takes the battle key typed in the input field and sets Title as the next scene. Unlike
        /// Battle1, it does not touch skills.
        /// </summary>
        public void BattleTest()
        {
            PlayerStatManagerData.Instance.SetSceneKey(_battleKey.text);
            PlayerStatManagerData.Instance.SetNextScene("Title");
            SceneController.Instance.LoadBattle();
        }

        /// <summary>
        /// Like BattleTest, but it reads the combat key field and loads the combat scene.
        /// </summary>
        public void CombatTest()
        {
            PlayerStatManagerData.Instance.SetSceneKey(_combatKey.text);
            PlayerStatManagerData.Instance.SetNextScene("Title");
            SceneController.Instance.LoadCombat();

            
        }

        /// <summary>
        /// Stores the key as the scene key, then loads the game over scene. End follows the same
        /// order for the ending scene.
        /// </summary>
        public void GameOver(string key)
        {
            PlayerStatManagerData.Instance.SetSceneKey(key);
            SceneController.Instance.LoadGameOver();
        }

        public void End(string key)
        {
            PlayerStatManagerData.Instance.SetSceneKey(key);
            SceneController.Instance.LoadEnd();
        }

        public void DemoEnd()
        {
            SceneController.Instance.LoadDemoEnd();
        }

        public void Chapter()
        {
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

        /// <summary>
        /// Forces slot "001" and loads it before showing the panel, replacing whatever slot was
        /// selected. OpenPreviewPanel does the same for the preview group.
        /// </summary>
        public void OpenTestPanel()
        {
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

        /// <summary>
        /// Disables the root buttons while a sub panel is open. OnPanelClose re-enables them, tells
        /// AccessibilityRuntime the root menu is active again and moves selection back to the start
        /// button.
        /// </summary>
        public void OnPanelOpen()
        {
            InteractableButtons(false);
            AccessibilityRuntime.NotifyRootMenuInactive();
        }

        public void OnPanelClose()
        {
            InteractableButtons(true);
            AccessibilityRuntime.NotifyRootMenuActive(this);
            OnSelectStart();
        }

        /// <summary>
        /// Does nothing outside debug builds. Debug.isDebugBuild is true in the editor and in
        /// development builds.
        /// </summary>
        public void TestCombat(string key)
        {
            if(Debug.isDebugBuild)
            {
                PlayerStatManagerData.Instance.SetSceneKey(key);
                PlayerStatManagerData.Instance.SetNextScene("Title");
                SceneController.Instance.LoadCombat();
            }
        }

        /// <summary>
        /// Same skill setup as Battle1 but with a caller-given scene key. Title is also set as the
        /// next scene before the battle loads.
        /// </summary>
        public void TestBattle(string key)
        {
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

        /// <summary>
        /// The slot panel reports through the root-menu calls. The settings and library panels
        /// instead pass their show flag to NotifyTitleSubPanelState.
        /// </summary>
        public void OpenSlot()
        {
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
            _systemSettingPanel.Show(show);
            AccessibilityRuntime.NotifyTitleSubPanelState(show);
        }

        public void ShowLibraryPanel(bool show)
        {
            _libraryPanel.Show(show);
            AccessibilityRuntime.NotifyTitleSubPanelState(show);
        }

        /// <summary>
        /// Sets slot "act1" first, then creates act game data, then loads the story scene.
        /// </summary>
        public void StartActGame()
        {
            SaveSystem.Instance.SetSlot("act1");
            SaveSystem.Instance.NewActGameData();
            SceneController.Instance.LoadStory();
        }

        /// <summary>
        /// Sets alpha, interactable and blocksRaycasts together. Setting only alpha to 0 would
        /// leave the group invisible but still clickable.
        /// </summary>
        void ShowPanel(CanvasGroup canvasGroup, bool enable)
        {
            canvasGroup.alpha = enable ? 1f : 0f;
            canvasGroup.interactable = enable;
            canvasGroup.blocksRaycasts = enable;
        }

        /// <summary>
        /// Application.Quit has no effect while running in the editor.
        /// </summary>
        public void ExitGame()
        {
            Application.Quit();
        }

        public void LoadEmptyScene()
        {
            SceneController.Instance.LoadNewScene("EmptyScene");
        }

        /// <summary>
        /// Passes the asset's full text to Application.OpenURL as it stands.
        /// </summary>
        public void OpenLinkUrl()
        {
            Application.OpenURL(_linkAsset.text);
        }

        public void InteractableButtons(bool interactable)
        {
            foreach(var item in _buttons)
            {
                if(item != null) { item.interactable = interactable; }
            }
        }

        /// <summary>
        /// Does the same as OnSelectStart. The system setting and library methods come in matching
        /// pairs the same way.
        /// </summary>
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
    }

}
