/*
 * Loads scenes additively through coroutines, optionally unloading the active scene first, and
 * marks each newly loaded scene as active. On Start it loads the "Start" scene without unloading
 * anything. LoadLevel picks a scene name by index from the inspector list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mortal.Battle {
    public class SceneController : MonoBehaviour
    {
        public static SceneController Instance;

        [SerializeField]
        private string[] _levelScenes;

        private string _startScene = "Start";

        
        /// <summary>
        /// Because this reads the active scene, the SetActiveScene call after each load decides
        /// which scene the next unload removes.
        /// </summary>
        public string CurrentScene => SceneManager.GetActiveScene().name;

        private void Awake()
        {
            if (!Instance)
            {
                Instance = this;
            }
        }

        private void Start()
        {
            LoadStart(false);
        }

        public void LoadStart(bool unloadCurrentScene)
        {
            StartCoroutine(StartLoadScene(_startScene, unloadCurrentScene));
        }

        public void LoadLevel(int level)
        {
            string level_scene = _levelScenes[level];
            StartCoroutine(StartLoadScene(level_scene, true));
        }

        public void LoadScene(string name)
        {
            StartCoroutine(StartLoadScene(name, true));
        }

        private IEnumerator StartLoadScene(string scene, bool unloadCurrentScene = false)
        {
            if (unloadCurrentScene){
                yield return SceneManager.UnloadSceneAsync(CurrentScene);
            }

            yield return SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
            // Making the new scene active is what lets a later load with unloading find and remove
            // it through CurrentScene.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene));
        }
    }
}
