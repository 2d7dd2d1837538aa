/*
 * Sets up a Unity world for combat tests. Reset clears the shared lookups and makes a fresh
 * localization object and input asset. Build and Fighter add components to inactive objects, fill
 * their fields by reflection, then activate them, so Awake and OnEnable see finished fields. Wire
 * walks serialized fields and asks Make for a value for each empty one, and Make wires whatever it
 * builds; a set of types under construction stops cycles. Siblings scans method bodies for generic
 * GetComponent calls so a made component gets the components it looks up beside it, and Run pumps
 * HostLoop frames until a coroutine ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Mortal.Combat;
using Mortal.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace Mortal.Tests.Combat
{
    // Builds the objects a combat job needs. Scenes and prefabs are not in the repo, so Wire stands in for
    // the editor: every serialized field left empty gets what Unity's serializer or a scene would give it
    // (empty strings, arrays and lists, new serializable classes, a fresh child object for a component).
    static class CombatWorld
    {
        /// <summary>
        /// DeclaredOnly is needed because Wire and Siblings walk the base types themselves; without
        /// it, inherited members would be visited once per level.
        /// </summary>
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The project's input actions (the paths the code looks up), shared by every field that takes the asset.
        public static InputActionAsset Input { get; private set; }

        // Objects of the scene that other objects point at (the scene's cross references); Wire hands these out.
        public static readonly Dictionary<Type, object> Known = new Dictionary<Type, object>();

        /// <summary>
        /// Call this before Build or Fighter. It empties Known, calls HostLoop.Reset and creates
        /// the input asset that Make hands to every InputActionAsset field.
        /// </summary>
        public static void Reset()
        {
            Known.Clear();
            HostLoop.Reset();
            new GameObject("Localization").AddComponent<LocalizationManager>();
            Input = ScriptableObject.CreateInstance<InputActionAsset>();
            // Each entry is "Map/action,action,..."; the first gives a map named UI with four
            // enabled actions: Click, Submit, Navigate and Cancel.
            foreach (var map in new[] { "UI/Click,Submit,Navigate,Cancel", "Player/Menu,Status,Auto,ToggleSelected,Nav_Left_1,Nav_Right_1" })
            {
                var actions = Input.AddActionMap(map.Split('/')[0]);
                foreach (var name in map.Split('/')[1].Split(',')) actions.AddAction(name).Enable();
            }
        }

        /// <summary>
        /// The given fields are set first so Wire only fills what the caller left empty, and the
        /// object stays inactive until then.
        /// </summary>
        public static T Build<T>(string name, params (string field, object value)[] set) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var c = go.AddComponent<T>();
            foreach (var (field, value) in set) Set(c, field, value);
            Wire(c);
            go.SetActive(true);
            return c;
        }

        /// <summary>
        /// The default stat data has 100 max and starting health, and 100 max stamina starting at
        /// 50. The set callback runs before Wire and data.Reset, so its changes are in place for
        /// both.
        /// </summary>
        public static CombatActionController Fighter(string name, Action<CombatStat> set = null)
        {
            var data = ScriptableObject.CreateInstance<CombatStat>();
            data.Name = name;
            data.MaxHealth = data.DefaultHealth = 100;
            data.MaxStamina = 100;
            data.DefaultStamina = 50;
            set?.Invoke(data);
            Wire(data);
            data.Reset();
            var go = new GameObject(name);
            go.SetActive(false);
            var stat = go.AddComponent<CombatStatController>();
            // _statData is set before Wire, so Wire sees it filled and does not make a blank
            // CombatStat in its place.
            Set(stat, "_statData", data);
            Wire(stat);
            var action = go.AddComponent<CombatActionController>();
            Wire(action);
            go.SetActive(true);
            // These calls come after activation, so they run after both components have woken.
            stat.SetStat(data);
            action.UI.SetStat(stat);
            return action;
        }

        /// <summary>
        /// Points each controller's TargetAction at the other, so both sides see their opponent.
        /// </summary>
        public static void Face(CombatActionController a, CombatActionController b)
        {
            typeof(CombatActionController).GetProperty("TargetAction").SetValue(a, b);
            typeof(CombatActionController).GetProperty("TargetAction").SetValue(b, a);
        }

        /// <summary>
        /// The root's own type starts in the building set, so a field of that same type inside it
        /// is left null rather than built again.
        /// </summary>
        public static void Wire(object o) => Wire(o, new HashSet<Type> { o.GetType() });

        // Fills the object's empty serialized fields; a type already being built further up is left empty.
        static void Wire(object o, HashSet<Type> building)
        {
            // Walks up the base types and stops at UnityEngine's own assembly, so fields of engine
            // classes such as MonoBehaviour are never touched.
            for (var t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    // Readonly and NonSerialized fields are skipped, and non-public fields count
                    // only with SerializeField, matching what Unity serializes.
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var current = f.GetValue(o);
                    // A destroyed Unity object compares equal to null through Unity's overloaded
                    // ==, so it counts as empty and gets replaced.
                    if (current != null && !(current is Object uo && uo == null)) continue;
                    // owner is null when the object is not a component, so objects made inside a
                    // ScriptableObject or plain class get no parent.
                    var value = Make(f.FieldType, o as Component, building);
                    if (value != null) f.SetValue(o, value);
                }
        }

        /// <summary>
        /// Strings, the input asset and Known entries are checked before anything is built, so
        /// shared scene objects are reused rather than made anew; arrays and lists come back empty.
        /// </summary>
        static object Make(Type t, Component owner, HashSet<Type> building)
        {
            if (t == typeof(string)) return "";
            if (t == typeof(InputActionAsset)) return Input;
            if (Known.TryGetValue(t, out var known)) return known;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            // building.Add fails for a type already under construction higher up. A cycle such as
            // A holding B holding A therefore ends with null in the inner field, and finally
            // removes the type so other branches can still build it.
            if (t.IsAbstract || t.IsInterface || !building.Add(t)) return null;
            try
            {
                // Component and GameObject fields get a new child object with a RectTransform,
                // kept inactive while its components are wired.
                if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                {
                    var go = new GameObject(t.Name);
                    go.SetActive(false);
                    go.AddComponent<RectTransform>();
                    if (owner != null) go.transform.SetParent(owner.transform, false);
                    if (t == typeof(GameObject)) { go.SetActive(true); return go; }
                    // Components the type looks up on its own object are added and wired first, so
                    // they exist when its Awake runs on activation.
                    foreach (var sibling in Siblings(t))
                        if (go.GetComponent(sibling) == null && building.Add(sibling))
                        {
                            Wire(go.AddComponent(sibling), building);
                            building.Remove(sibling);
                        }
                    // Transform types reuse the object's RectTransform; otherwise a component
                    // already added as a sibling is reused before adding one.
                    var c = typeof(Transform).IsAssignableFrom(t) ? go.transform : go.GetComponent(t) ?? go.AddComponent(t);
                    Wire(c, building);
                    go.SetActive(true);
                    return c;
                }
                if (typeof(ScriptableObject).IsAssignableFrom(t))
                {
                    var so = ScriptableObject.CreateInstance(t);
                    Wire(so, building);
                    return so;
                }
                // Only serializable classes with a parameterless constructor are made; anything
                // else stays null.
                if (t.IsClass && t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var v = Activator.CreateInstance(t);
                    Wire(v, building);
                    return v;
                }
                return null;
            }
            finally { building.Remove(t); }
        }

        // The components a type takes from its own object with GetComponent<T>() (read from its code), which
        // its prefab holds beside it.
        static readonly Dictionary<Type, List<Type>> siblings = new Dictionary<Type, List<Type>>();

        /// <summary>
        /// Results are cached per type, and the list is stored before the scan so a repeated lookup
        /// returns it.
        /// </summary>
        static IEnumerable<Type> Siblings(Type type)
        {
            if (siblings.TryGetValue(type, out var known)) return known;
            var found = siblings[type] = new List<Type>();
            for (var t = type; t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
                foreach (var m in t.GetMethods(All))
                {
                    var il = m.GetMethodBody()?.GetILAsByteArray();
                    if (il == null) continue;
                    for (int i = 0; i + 4 < il.Length; i++)
                    {
                        // At each byte equal to either value checked here, the next four bytes are
                        // read as a method token. A byte inside another operand can match too, and
                        // a token that fails to resolve is skipped.
                        if (il[i] != 0x28 && il[i] != 0x6F) continue;
                        MethodBase callee;
                        try { callee = t.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1), t.IsGenericType ? t.GetGenericArguments() : null, null); }
                        catch (Exception) { continue; }
                        // Only generic GetComponent or TryGetComponent declared on Component
                        // count; each concrete component type argument is kept once.
                        if (callee is MethodInfo mi && mi.IsGenericMethod && (mi.Name == "GetComponent" || mi.Name == "TryGetComponent")
                            && mi.DeclaringType == typeof(Component))
                        {
                            var wanted = mi.GetGenericArguments()[0];
                            if (typeof(Component).IsAssignableFrom(wanted) && !wanted.IsAbstract && !found.Contains(wanted)) found.Add(wanted);
                        }
                    }
                }
            return found;
        }

        // Runs a coroutine of the game to its end, frame by frame, as the engine would.
        public static void Run(IEnumerator routine, int maxFrames = 5000)
        {
            // HostLoop is stepped once per loop pass. If the wrapper has not signalled done after
            // maxFrames steps (5000 by default), the host is destroyed and a TimeoutException is
            // thrown.
            var host = new GameObject("Runner").AddComponent<Runner>();
            bool done = false;
            host.StartCoroutine(Wrap(routine, () => done = true));
            for (int i = 0; i < maxFrames && !done; i++) HostLoop.Step();
            Object.Destroy(host.gameObject);
            if (!done) throw new TimeoutException("coroutine did not finish");
        }

        static IEnumerator Wrap(IEnumerator routine, Action done)
        {
            // Yielding the routine makes the engine run it as a nested coroutine, so done fires
            // only after its last step.
            yield return routine;
            done();
        }

        class Runner : MonoBehaviour { }
    }
}
