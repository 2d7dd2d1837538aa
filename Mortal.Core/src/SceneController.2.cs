/*
 * Drives scene changes, loading every scene additively. A load kills running tweens, records the
 * target scene, and may first show the loading scene. It then unloads the active scene, loads and
 * activates the target, and resets the time scale. The loading scene stays up until the new scene
 * calls UnloadLoading, as the game-over screen does. Status moves to Prepare while the loading
 * scene loads, Loading while the target loads, and Complete afterwards. The title scene is loaded
 * on Start, and accessibility panel navigation is ticked every frame.
 */
using Lean.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace Mortal.Core
{
    public class SceneController : MonoBehaviour
    {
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

        private readonly string _loading_1 = "Loading1";

        private Status _status;

        private string _currentLoadingScene;

        public static SceneController Instance { get; private set; }

        /// <summary>
        /// IsPrepare is true from the start of the loading-scene load until the target load begins.
        /// </summary>
        public bool IsPrepare => _status == Status.Prepare;

        public bool IsLoading => _status == Status.Loading;

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            LoadScene(_title);
        }

        private void Update()
        {
            LegendOfMortalAccessibilityMod.AccessibilityRuntime.TickPanelNavigation();
        }

        public string CurrentScene => SceneManager.GetActiveScene().name;

        public void LoadCurrentScene() => LoadNewScene(PlayerStatManagerData.Instance.CurrentScene);

        public void LoadTitle() => LoadNewScene(_title);

        public void LoadBattle() => LoadNewScene(_battle);

        public void LoadCombat() => LoadNewScene(_combat);

        public void LoadStory() => LoadNewScene(_story);

        public void LoadBreak() => LoadNewScene(_break);

        public void LoadFree() => LoadNewScene(_free);

        public void LoadGameOver() => LoadNewScene(_gameover);

        public void LoadEnd() => LoadNewScene(_end);

        public void LoadDemoEnd() => LoadNewScene(_demoEnd);

        /// <summary>
        /// This always unloads the active scene before loading the target.
        /// </summary>
        public void LoadNewScene(string name) => StartCoroutine(StartLoadScene(name, true));

        /// <summary>
        /// The active scene is unloaded only when the target is already loaded. If Title is not
        /// loaded yet at start, whatever scene is active stays and Title is added beside it.
        /// </summary>
        public void LoadScene(string name)
        {
            bool isLoaded = IsSceneLoaded(name);
            StartCoroutine(StartLoadScene(name, isLoaded));
        }

        public void LoadNextScene()
        {
            string name = PlayerStatManagerData.Instance.CurrentNextScene;
            // A null or empty next-scene name is logged, and nothing is loaded.
            if (string.IsNullOrEmpty(name))
            {
                Debug.LogError("場景名稱為空白");
                return;
            }
            StartCoroutine(StartLoadScene(name, true));
        }

        public void SaveData(GameSave gameSave)
        {
        }

        public void LoadData(GameSave gameSave)
        {
        }

        /// <summary>
        /// GetSceneByName only finds scenes that are currently loaded, so IsValid means the scene
        /// is loaded.
        /// </summary>
        private bool IsSceneLoaded(string name) => SceneManager.GetSceneByName(name).IsValid();

        private IEnumerator StartLoadScene(string scene, bool unloadCurrentScene)
        {
            // Tweens are killed first so none keep targeting objects that are about to be
            // unloaded.
            DG.Tweening.DOTween.KillAll();
            PlayerStatManagerData.Instance.SetCurrentScene(scene);

            // Only Title, Story, Free, Battle and Combat get the loading scene in between.
            string currentLoadingScene = HasLoadingScene(scene) ? _loading_1 : "";

            if (!string.IsNullOrEmpty(currentLoadingScene))
            {
                yield return StartCoroutine(LoadLoadingScene(currentLoadingScene));
            }

            // A zero-second wait still yields, deferring the unload to a later frame.
            yield return new WaitForSeconds(0);

            if (unloadCurrentScene)
            {
                // The active scene is still the old one here, because SetActiveScene only runs
                // after the target has loaded.
                yield return SceneManager.UnloadSceneAsync(CurrentScene);
            }

            yield return StartCoroutine(LoadTargetScene(scene));

            // An additively loaded scene does not become active by itself; activating it makes
            // CurrentScene name it for the next unload.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene));

            // Whatever time scale the previous scene left is reset to normal speed.
            Time.timeScale = 1;
        }

        /// <summary>
        /// The loaded scene calls this once it is ready, and it returns at once if no loading scene
        /// is up. After unloading, it frees unused assets and forces a garbage collection.
        /// </summary>
        public IEnumerator UnloadLoading()
        {
            if (string.IsNullOrEmpty(_currentLoadingScene))
            {
                yield break;
            }
            yield return SceneManager.UnloadSceneAsync(_currentLoadingScene, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
            // The name is cleared so that a second call returns immediately.
            _currentLoadingScene = string.Empty;
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        private IEnumerator LoadLoadingScene(string name)
        {
            _status = Status.Prepare;

            _currentLoadingScene = name;
            AsyncOperation loadingPageLoadOperation = SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
            yield return loadingPageLoadOperation;
        }

        private IEnumerator LoadTargetScene(string sceneName)
        {
            _status = Status.Loading;
            // An empty name drops the status to None, and nothing is loaded.
            if (string.IsNullOrEmpty(sceneName))
            {
                _status = Status.None;
                yield break;
            }
            AsyncOperation targetLoadOperation = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            yield return targetLoadOperation;
            _status = Status.Complete;
        }

        private void LogMessage(string message)
        {
            if (_debug)
            {
                Debug.Log("[SceneController]" + message);
            }
        }

        /// <summary>
        /// Break, GameOver, End and DemoEnd are not listed here, so they load with no loading scene
        /// in between.
        /// </summary>
        private bool HasLoadingScene(string name)
        {
            return name == _title || name == _story || name == _free || name == _battle || name == _combat;
        }

        private enum Status
        {
            None,
            Prepare,
            Start,
            Loading,
            Complete,
        }
    }
}
