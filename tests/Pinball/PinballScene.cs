using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LegendOfMortalAccessibilityMod;
using Lean.Localization;
using Mortal.Core;
using Mortal.Pinball;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Tests.Pinball
{
    /// <summary>
    /// Plays the pinball scene's part for one test: the game's systems with the scene controller having loaded the
    /// Pinball scene, the accessibility hub past its gate (test code only), and a machine of three score triggers, two
    /// marbles, six pins and two pillars. Empty serialized references are wired as the inspector would (a child object
    /// holding a component of the field's type, one asset per type).
    /// </summary>
    internal sealed class PinballScene : IDisposable
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        readonly string root = Path.Combine(Path.GetTempPath(), "mortal-pinball-" + Guid.NewGuid().ToString("N"));
        readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();
        public readonly PinballManager Manager;
        public readonly SpringLauncher2D Spring;
        public readonly ScoreTrigger[] Triggers = new ScoreTrigger[3];
        public readonly Marble[] Marbles = new Marble[2];
        public readonly List<Pin> Pins = new List<Pin>();
        public readonly List<Pillar> Pillars = new List<Pillar>();
        public readonly FlagData ScoreFlag, BrokenFlag, BrokenCountFlag;

        public PinballScene()
        {
            HostLoop.Reset();
            Directory.CreateDirectory(Path.Combine(root, "Mortal_Data"));
            Application.dataPath = Path.Combine(root, "Mortal_Data");
            foreach (var field in new[] { "_eventPath", "_queuePath" }) SetHub(field, null);
            SetHub("_verificationChecked", true);
            SetHub("_verificationVerified", true);
            AccessibilityRuntime.Reset();
            LeanLocalization.CurrentLanguage = "zh";
            LeanLocalization.AddTranslation("zh", "Pinball/Score", "分數 {0}");
            LeanLocalization.AddTranslation("zh", "Pinball/Round", "回合 {0}/{1}");
            LeanLocalization.AddTranslation("zh", "Pinball/TotalScore", "總分 {0}");
            Asset<PlayerStatManagerData>();
            foreach (var system in new[] { typeof(SoundManager), typeof(LocalizationManager), typeof(EventSystem), typeof(SceneController) })
                UnityEngine.Object.DontDestroyOnLoad(new GameObject(system.Name).AddComponent(system).gameObject);
            HostLoop.Run(10);
            SceneController.Instance.LoadPinball();
            HostLoop.Run(10);

            for (int i = 0; i < 6; i++) Pins.Add(Build<Pin>("Pin" + i, true));
            for (int i = 0; i < 2; i++) Pillars.Add(Set(Build<Pillar>("Pillar" + i, true), "_index", i + 1));
            foreach (var body in Pins.Select(p => p.Rigidbody).Concat(Pillars.Select(p => p.Rigidbody)))
                body.bodyType = RigidbodyType2D.Static;
            var pool = Build<DisplayPointPool>("DisplayPointPool");
            Set(pool, "_prefab", Build<DisplayPoint>("DisplayPoint").gameObject);
            pool.gameObject.SetActive(true);
            Build<DisplayUIManager>("DisplayUIManager", true);

            Manager = Build<PinballManager>("PinballManager");
            Spring = (SpringLauncher2D)Get(Manager, "_spring");
            var map = ScriptableObject.CreateInstance<InputActionAsset>().AddActionMap("Pinball");
            foreach (var action in new[] { "Launch", "Restart", "Shake", "End" })
                map.AddAction(action, "<Keyboard>/" + (action == "Launch" ? "space" : action.ToLowerInvariant()[0].ToString()));
            Set(Spring, "_launchAction", InputActionReference.Create(map.FindAction("Launch")));
            for (int i = 0; i < Triggers.Length; i++)
                Triggers[i] = Set(Set(Build<ScoreTrigger>("Trigger" + i, true), "_index", i), "_score", i + 1);
            for (int i = 0; i < Marbles.Length; i++)
            {
                // A marble's body and collider sit on the marble itself.
                Marbles[i] = Build<Marble>("Marble" + i, true);
                Set(Marbles[i], "_rigidbody", Marbles[i].gameObject.AddComponent<Rigidbody2D>());
                Set(Marbles[i], "_collider", Marbles[i].gameObject.AddComponent<Collider2D>());
            }
            Set(Manager, "_scoreTriggers", Triggers);
            Set(Manager, "_marbles", Marbles);
            Set(Manager, "_dismantle", null);
            Set(Manager, "_scoreFlag", ScoreFlag = ScriptableObject.CreateInstance<FlagData>());
            Set(Manager, "_brokenFlag", BrokenFlag = ScriptableObject.CreateInstance<FlagData>());
            Set(Manager, "_brokenCountFlag", BrokenCountFlag = ScriptableObject.CreateInstance<FlagData>());
            ((GameObject)Get(Manager, "_brokenPanel")).SetActive(false);
            // The machine's buttons, wired as the editor does: launch charges the spring, restart calls the manager.
            var launch = new GameObject("LaunchButton", typeof(Button)).AddComponent<EventTrigger>();
            launch.triggers.Add(new EventTrigger.Entry());
            launch.triggers[0].callback.AddPersistentListener(Spring, "StartCharge");
            ((Button)Get(Manager, "_restartButton")).onClick.AddPersistentListener(Manager, "RestartGame");
            Manager.gameObject.SetActive(true);
            HostLoop.Run(5);
        }

        public T Asset<T>() where T : ScriptableObject => (T)Asset(typeof(T), 0);

        ScriptableObject Asset(Type type, int depth)
        {
            if (assets.TryGetValue(type, out ScriptableObject found)) return found;
            var asset = ScriptableObject.CreateInstance(type);
            assets[type] = asset;
            Wire(asset, null, depth);
            return asset;
        }

        /// <summary>An object holding T with its references wired, inactive unless asked.</summary>
        public T Build<T>(string name, bool active = false) where T : Component
        {
            var holder = new GameObject(name);
            holder.SetActive(false);
            var component = holder.AddComponent<T>();
            Wire(component, holder.transform, 0);
            holder.SetActive(active);
            return component;
        }

        void Wire(object target, Transform parent, int depth)
        {
            if (depth > 3) return;
            for (Type t = target.GetType(); t != null && t.Assembly.GetName().Name.StartsWith("Mortal"); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    Type ft = f.FieldType;
                    if (f.GetValue(target) != null || ft == t || (!f.IsPublic && !f.IsDefined(typeof(SerializeField)))) continue;
                    if (ft == typeof(GameObject)) f.SetValue(target, Child(f.Name, parent));
                    else if (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract && parent != null)
                    {
                        var child = Child(f.Name, parent);
                        var component = ft == typeof(Transform) ? child.transform : child.AddComponent(ft);
                        f.SetValue(target, component);
                        Wire(component, child.transform, depth + 1);
                    }
                    else if (typeof(ScriptableObject).IsAssignableFrom(ft) && !ft.IsAbstract) f.SetValue(target, Asset(ft, depth + 1));
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                }
        }

        static GameObject Child(string name, Transform parent)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent, false);
            return child;
        }

        public static T Set<T>(T target, string field, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields);
                if (f == null) continue;
                f.SetValue(target, value);
                return target;
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        public static object Get(object target, string field)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(field, Fields);
                if (f != null) return f.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        static void SetHub(string field, object value)
            => typeof(AccessibilityRuntime).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);

        /// <summary>The physics engine's part: the marble rolls onto the spring from above.</summary>
        public void RollOntoSpring(Marble marble)
        {
            var collision = new Collision2D();
            var type = typeof(Collision2D);
            type.GetProperty("collider").SetValue(collision, (Collider2D)Get(marble, "_collider"));
            type.GetProperty("rigidbody").SetValue(collision, marble.Rigidbody);
            var contact = new ContactPoint2D();
            object boxed = contact;
            typeof(ContactPoint2D).GetProperty("normal").SetValue(boxed, new Vector2(0f, -1f));
            type.GetField("contacts", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(collision, new[] { (ContactPoint2D)boxed });
            Send(Spring, "OnCollisionEnter2D", collision);
        }

        /// <summary>The physics engine's part: the marble drops into the trigger's hole.</summary>
        public void Drop(Marble marble, ScoreTrigger trigger) => Send(trigger, "OnTriggerEnter2D", (Collider2D)Get(marble, "_collider"));

        static void Send(object target, string message, object argument)
            => target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new[] { argument });

        public void Press(Key key)
        {
            Keyboard.current.SetKey(key, true);
            HostLoop.Step();
            Keyboard.current.SetKey(key, false);
            HostLoop.Step();
        }

        /// <summary>Interrupting announcement ("" when none) and the queued lines, as the companion would speak them.</summary>
        public string Spoken()
        {
            string path = Path.Combine(root, "LegendOfMortalAccessibilityRuntime.event");
            return File.Exists(path) ? File.ReadAllText(path).Split(new[] { '\t' }, 3)[2] : "";
        }

        public string[] Queued()
        {
            string path = Path.Combine(root, "LegendOfMortalAccessibilityRuntime.queue");
            return File.Exists(path) ? Array.ConvertAll(File.ReadAllLines(path), l => l.Split(new[] { '\t' }, 3)[2]) : new string[0];
        }

        public void Dispose()
        {
            HostLoop.Reset();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
