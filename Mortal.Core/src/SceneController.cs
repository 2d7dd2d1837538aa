/*
 * Central scene switcher reached through a static instance. Each Load method resolves a scene name
 * and runs the StartLoadScene coroutine. That coroutine records the target in
 * PlayerStatManagerData, may add the Loading1 scene, unloads the active scene, loads the target
 * additively and makes it active. The loading scene stays open until a caller runs UnloadLoading,
 * as TitleManager does in its Start. _status moves through Prepare, Loading and Complete so other
 * code can poll IsPrepare and IsLoading.
 */
using LegendOfMortalAccessibilityMod;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace Mortal.Core
{
    public class SceneController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; a later instance overwrites an earlier one.
        /// </summary>
        public static SceneController Instance { get; private set; }

        [SerializeField] private bool _debug;

        private readonly string _story = "Story";

        private readonly string _break = "Break";

        private readonly string _title = "Title";

        private readonly string _free = "Free";

        private readonly string _battle = "Battle";

        private readonly string _combat = "Combat";

        private readonly string _gameover = "GameOver";

        private readonly string _end = "End";

        private readonly string _demoEnd = "DemoEnd";

        private readonly string _pinball = "Pinball";

        private readonly string _loading_1 = "Loading1";

        /// <summary>
        /// Only the loading coroutines set this; it falls back to None only when the target scene
        /// name is empty.
        /// </summary>
        private Status _status;

        /// <summary>
        /// Name of the additive loading scene that is open, or null or empty when none is open.
        /// </summary>
        private string _currentLoadingScene;

        enum Status
        {
            None,
            Prepare,
            Start,
            Loading,
            Complete,
        }

        public bool IsPrepare => _status == Status.Prepare;

        public bool IsLoading => _status == Status.Loading;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            // Because this goes through LoadScene, the active scene is unloaded at startup only if
            // a scene named Title already exists.
            LoadScene(_title);
        }

        private void Update()
        {
            AccessibilityRuntime.TickPanelNavigation();
        }

        public string CurrentScene => SceneManager.GetActiveScene().name;

        public void LoadCurrentScene()
        {
            // Opens whatever scene name PlayerStatManagerData holds at this moment.
            LoadNewScene(PlayerStatManagerData.Instance.CurrentScene);
        }

        public void LoadTitle()
        {
            LoadNewScene(_title);
        }

        public void LoadBattle()
        {
            LoadNewScene(_battle);
        }

        public void LoadCombat()
        {
            LoadNewScene(_combat);
        }

        public void LoadStory()
        {
            LoadNewScene(_story);
        }

        public void LoadBreak()
        {
            LoadNewScene(_break);
        }

        public void LoadFree()
        {
            LoadNewScene(_free);
        }

        public void LoadGameOver()
        {
            LoadNewScene(_gameover);
        }

        public void LoadEnd()
        {
            LoadNewScene(_end);
        }

        public void LoadDemoEnd()
        {
            LoadNewScene(_demoEnd);
        }

        public void LoadPinball()
        {
            LoadNewScene(_pinball);
        }

        /// <summary>
        /// 載入新場景
        /// </summary>
        /// <param name="name"></param>
        public void LoadNewScene(string name)
        {
            // Always unloads the active scene before loading the target.
            StartCoroutine(StartLoadScene(name, true));
        }

        public void LoadScene(string name)
        {
            // Unloads the active scene only if a scene with this name is already loaded; otherwise
            // the target is added on top.
            var isLoaded = IsSceneLoaded(name);
            StartCoroutine(StartLoadScene(name, isLoaded));
        }

        public void LoadNextScene()
        {
            string name = PlayerStatManagerData.Instance.CurrentNextScene;
            // Logs an error and does nothing when no next scene is recorded.
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogError("場景名稱為空白");
                return;
            }
            StartCoroutine(StartLoadScene(name, true));
        }

        /// <summary>
        /// 存檔
        /// </summary>
        /// <param name="gameSave"></param>
        public void SaveData(GameSave gameSave)
        {
        }

        /// <summary>
        /// 讀檔
        /// </summary>
        /// <param name="gameSave"></param>
        public void LoadData(GameSave gameSave)
        {
        }

        /// <summary>
        /// 場景是否已經讀取
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool IsSceneLoaded(string name)
        {
            // GetSceneByName gives a valid Scene only for a scene that is loaded, so IsValid
            // serves as the loaded check.
            var scene = SceneManager.GetSceneByName(name);
            return scene.IsValid();
        }

        private IEnumerator StartLoadScene(string scene, bool unloadCurrentScene)
        {
            // Stops all running tweens without completing them, then records the target as the
            // current scene before any loading starts.
            DOTween.KillAll(false);
            PlayerStatManagerData.Instance.SetCurrentScene(scene);

            // Only Title, Story, Free, Battle, Combat and Pinball get the Loading1 overlay; other
            // scenes switch without it.
            var loadingScene = HasLoadingScene(scene) ? _loading_1 : string.Empty;
            if (!string.IsNullOrEmpty(loadingScene))
            {
                yield return StartCoroutine(LoadLoadingScene(loadingScene));
            }

            // Yields for one frame after the overlay is in place and before anything is unloaded.
            yield return new WaitForSeconds(0);

            // 卸載目前場景
            if (unloadCurrentScene)
            {
                // An additive load does not change the active scene, so the scene removed here is
                // the previous one, not the loading overlay.
                yield return SceneManager.UnloadSceneAsync(CurrentScene);
            }

            yield return StartCoroutine(LoadTargetScene(scene));

            // Makes the new scene active so that CurrentScene and the next unload refer to it,
            // then resets the time scale to 1.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene));
            Time.timeScale = 1;
        }

        public IEnumerator UnloadLoading()
        {
            // Ends at once when no loading scene is open.
            if (string.IsNullOrEmpty(_currentLoadingScene))
            {
                yield break;
            }
            yield return SceneManager.UnloadSceneAsync(_currentLoadingScene,
                                              UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
            // After the overlay is gone, unused assets are unloaded and a garbage collection is
            // forced.
            _currentLoadingScene = string.Empty;

            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }

        private IEnumerator LoadLoadingScene(string name)
        {
            // Prepare covers the time the overlay takes to load, before the target scene starts.
            _status = Status.Prepare;
            _currentLoadingScene = name;
            AsyncOperation result = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
            yield return result;
        }

        private IEnumerator LoadTargetScene(string sceneName)
        {
            _status = Status.Loading;
            // An empty name sets the status back to None and loads nothing.
            if (string.IsNullOrEmpty(sceneName))
            {
                _status = Status.None;
                yield break;
            }

            AsyncOperation result = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);

            yield return result;
            _status = Status.Complete;
        }

        private void LogMessage(string message)
        {
            if (_debug)
            {
                Debug.Log("[SceneController]" + message);
            }
        }

        private bool HasLoadingScene(string name)
        {
            return name == _title || name == _story || name == _free || name == _battle || name == _combat || name == _pinball;
        }
    }
}
