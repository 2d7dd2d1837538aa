// Stands in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode, UnloadSceneOptions). There are no
// scene files: loading a scene by name opens an empty scene that new GameObjects join while it is active; the load
// finishes at the start of the next HostLoop.Step and raises sceneLoaded. Loading in Single mode and unloading destroy
// the scene's root objects (those marked DontDestroyOnLoad stay).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct Scene
    {
        internal int handle;
        internal Scene(int handle) { this.handle = handle; }
        public string name => SceneManager.NameOf(handle);
        public bool isLoaded => SceneManager.IsLoaded(handle);
        public bool IsValid() => isLoaded;
        public GameObject[] GetRootGameObjects()
        {
            int h = handle;
            return GameObject.all.Where(g => g.transform.parent == null && g.sceneOf.handle == h).ToArray();
        }
    }

    public static class SceneManager
    {
        static readonly Dictionary<int, string> loaded = new Dictionary<int, string>();
        static int nextHandle, activeHandle;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() => Reset();
        internal static void Reset()
        {
            loaded.Clear();
            nextHandle = 1;
            activeHandle = Open("SampleScene");
        }
        static int Open(string sceneName)
        {
            int h = nextHandle++;
            loaded[h] = sceneName;
            return h;
        }
        internal static string NameOf(int handle) => loaded.TryGetValue(handle, out string n) ? n : null;
        internal static bool IsLoaded(int handle) => loaded.ContainsKey(handle);

        public static Scene GetActiveScene() => new Scene(activeHandle);
        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded) return false;
            activeHandle = scene.handle;
            return true;
        }
        /// <summary>
        /// A name that is not loaded gives handle 0, an invalid scene.
        /// </summary>
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(p => p.Value == name).Key);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            HostLoop.AtNextFrame(() =>
            {
                Load(sceneName, mode);
                op.Complete();
            });
            return op;
        }
        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (int h in loaded.Keys.ToArray()) Close(h);
            int handle = Open(sceneName);
            if (mode == LoadSceneMode.Single) activeHandle = handle;
            sceneLoaded?.Invoke(new Scene(handle), mode);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(sceneName, UnloadSceneOptions.None);
        public static AsyncOperation UnloadSceneAsync(string sceneName, UnloadSceneOptions options) => UnloadSceneAsync(GetSceneByName(sceneName), options);
        /// <summary>
        /// The options are ignored. This stub also unloads the last loaded scene, leaving the
        /// active handle at 0, where Unity refuses to unload it.
        /// </summary>
        static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            if (!scene.isLoaded) return null;
            AsyncOperation op = new AsyncOperation();
            HostLoop.AtNextFrame(() =>
            {
                Close(scene.handle);
                if (activeHandle == scene.handle) activeHandle = loaded.Keys.FirstOrDefault();
                op.Complete();
            });
            return op;
        }
        static void Close(int handle)
        {
            foreach (GameObject root in new Scene(handle).GetRootGameObjects())
                if (!root.dontDestroyOnLoad) Object.DestroyImmediate(root);
            loaded.Remove(handle);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // Child objects are ignored silently, where Unity reports an error.
            if (go.transform.parent == null) go.sceneOf = scene;
        }
    }
}
