// Stands in for the engine's player loop and clock (UnityEngine.Time): the host (a test or the example program) calls
// HostLoop.Step to run one frame: Time advances, finished loads complete, Start runs for new behaviours, then
// FixedUpdate (once a frame), Update, the Updating event, coroutines, LateUpdate, end-of-frame coroutines, delayed
// Destroys and FrameEnded. HostLoop.Reset clears all engine state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class HostLoop
    {
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyLater = new List<KeyValuePair<Object, float>>();
        static readonly List<Action> nextFrame = new List<Action>();

        public static event Action Updating;
        public static event Action FrameEnded;
        public static event Action Resetting;

        internal static void Register(Behaviour b)
        {
            if (!behaviours.Contains(b)) behaviours.Add(b);
        }
        internal static void DestroyLater(Object obj, float at) => destroyLater.Add(new KeyValuePair<Object, float>(obj, at));
        // Work the stand-ins finish at the start of the next frame (scene loads, asynchronous operations).
        internal static void AtNextFrame(Action action) => nextFrame.Add(action);

        public static void Run(int frames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.Advance(deltaTime);
            Action[] pending = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action a in pending) a();

            behaviours.RemoveAll(b => b.destroyed);
            Behaviour[] live = behaviours.ToArray();
            foreach (Behaviour b in live)
                if (!b.started && b.isActiveAndEnabled && b is MonoBehaviour mb)
                {
                    b.started = true;
                    Messages.Send(mb, "Start");
                }
            foreach (Behaviour b in live) if (b.isActiveAndEnabled && b is MonoBehaviour mb && b.started) Messages.Send(mb, "FixedUpdate");
            foreach (Behaviour b in live) if (b.isActiveAndEnabled && b is MonoBehaviour mb && b.started) Messages.Send(mb, "Update");
            Updating?.Invoke();
            Coroutines.Tick(false);
            foreach (Behaviour b in live) if (b.isActiveAndEnabled && b is MonoBehaviour mb && b.started) Messages.Send(mb, "LateUpdate");
            Coroutines.Tick(true);

            foreach (KeyValuePair<Object, float> d in destroyLater.ToArray())
                if (d.Value <= Time.time)
                {
                    destroyLater.Remove(d);
                    Object.DestroyImmediate(d.Key);
                }
            FrameEnded?.Invoke();
        }

        // Sends OnApplicationQuit to every live MonoBehaviour (Application.Quit).
        internal static void Quit()
        {
            foreach (Object o in Object.Live(typeof(MonoBehaviour), true).ToArray()) Messages.Send(o, "OnApplicationQuit");
        }

        // Destroys every live object and puts the engine's static state (clock, settings, scenes, random seed) back to
        // its start; then raises Resetting for the other stand-ins.
        public static void Reset()
        {
            foreach (GameObject go in GameObject.all.Where(g => g.transform.parent == null).ToArray()) Object.DestroyImmediate(go);
            foreach (ScriptableObject so in ScriptableObject.all.ToArray()) Object.DestroyImmediate(so);
            GameObject.all.Clear();
            ScriptableObject.all.Clear();
            behaviours.Clear();
            destroyLater.Clear();
            nextFrame.Clear();
            Coroutines.Clear();
            Time.Reset();
            PlayerPrefs.DeleteAll();
            Random.Reset();
            Screen.Reset();
            Cursor.Reset();
            SceneManagement.SceneManager.Reset();
            Resetting?.Invoke();
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
        }
        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}
