using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LegendOfMortalAccessibilityMod;
using Lean.Localization;
using Mortal.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Mortal.Tests.Free
{
    /// <summary>
    /// Plays the free-mode scene's part for one test: the game's systems (stats, missions, sound, scenes, text), the
    /// accessibility hub past its gate (test code only), and the inspector's wiring, which gives every empty serialized
    /// reference an object of its own (one asset per type).
    /// </summary>
    internal sealed class FreeScene : IDisposable
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        readonly string root = Path.Combine(Path.GetTempPath(), "mortal-free-" + Guid.NewGuid().ToString("N"));
        readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();
        public readonly PlayerStatManagerData Player;
        public readonly MissionManagerData Missions;

        public FreeScene()
        {
            HostLoop.Reset();
            Directory.CreateDirectory(Path.Combine(root, "Mortal_Data"));
            Application.dataPath = Path.Combine(root, "Mortal_Data");
            foreach (var field in new[] { "_eventPath", "_queuePath" }) SetHub(field, null);
            SetHub("_verificationChecked", true);
            SetHub("_verificationVerified", true);
            AccessibilityRuntime.Reset();

            var stats = Asset<PlayerStatData>();
            foreach (GameStatType type in Enum.GetValues(typeof(GameStatType)))
                stats.List.Add(Set(Set(ScriptableObject.CreateInstance<GameStat>(), "_type", type), "_max", 100));
            Player = Asset<PlayerStatManagerData>();
            Player.SetGameTime(1, 1, MonthStageType.上旬);
            Missions = Asset<MissionManagerData>();
            LeanLocalization.CurrentLanguage = "zh";
            LeanLocalization.AddTranslation("zh", "System/CostAction", "行動 {0}");
            foreach (var system in new[] { typeof(SoundManager), typeof(SceneController), typeof(LocalizationManager), typeof(EventSystem) })
                new GameObject(system.Name).AddComponent(system);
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

        /// <summary>Builds an inactive object holding T, wires it, and lets the caller finish it before it wakes.</summary>
        public T Build<T>(string name) where T : Component
        {
            var holder = new GameObject(name);
            holder.SetActive(false);
            var component = holder.AddComponent<T>();
            Wire(component, holder.transform, 0);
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
                    else if (ft.IsClass && ft.IsSerializable && ft.GetConstructor(Type.EmptyTypes) != null && ft != typeof(string))
                    {
                        object value = Activator.CreateInstance(ft);
                        f.SetValue(target, value);
                        Wire(value, parent, depth + 1);
                    }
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

        /// <summary>An input asset holding the named actions ("Map/Action").</summary>
        public static InputActionAsset Input(params string[] actions)
        {
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            foreach (var group in actions.Select(a => a.Split('/')).GroupBy(p => p[0]))
            {
                var map = asset.AddActionMap(group.Key);
                foreach (var parts in group) map.AddAction(parts[1]).Enable();
            }
            return asset;
        }

        /// <summary>The text of the last interrupting announcement ("" when none).</summary>
        public string Spoken()
        {
            string path = Path.Combine(root, "LegendOfMortalAccessibilityRuntime.event");
            return File.Exists(path) ? File.ReadAllText(path).Split(new[] { '\t' }, 3)[2] : "";
        }

        public void Dispose()
        {
            HostLoop.Reset();
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
