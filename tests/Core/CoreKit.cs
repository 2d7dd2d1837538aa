/*
 * Creates system ScriptableObjects for core tests, one instance per type kept in a dictionary, and
 * builds components on inactive objects for tests to activate. GameWorld fills the stat and
 * relationship lists with one entry per enum value and the flag collection with three named flags
 * plus any extra names, then links the mission data to that collection. Asset makes each asset
 * once and fills its empty fields, recursing into asset-typed fields through the same dictionary
 * so every reference to a type points at one shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mortal.Core;
using UnityEngine;

namespace Mortal.Tests.Core
{
    /// <summary>
    /// Plays the inspector's part: sets serialized fields, and wires one asset per type into every
    /// empty asset field, as a game's scene holds each system asset once.
    /// </summary>
    internal static class CoreKit
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// A component on a new inactive object with its fields set; activating the object runs
        /// Awake and OnEnable as a scene load does.
        /// </summary>
        public static T Component<T>(Transform parent, params object[] fieldValues) where T : Component =>
            Set(Add<T>(parent, null, false), fieldValues);

        /// <summary>
        /// This works because Add returns the object's existing RectTransform for Transform; the
        /// object is left inactive.
        /// </summary>
        public static GameObject Child(Transform parent) => Component<Transform>(parent).gameObject;

        /// <summary>
        /// The system assets, holding every stat, every character and the flags the systems read.
        /// </summary>
        public static Dictionary<Type, ScriptableObject> GameWorld(params string[] flagNames)
        {
            var world = new Dictionary<Type, ScriptableObject>();
            var stats = Asset<PlayerStatData>(world);
            foreach (GameStatType type in Enum.GetValues(typeof(GameStatType)))
                stats.List.Add(Set(Set(ScriptableObject.CreateInstance<GameStat>(), "_type", type), "_max", 100));
            var relationships = Asset<RelationshipData>(world);
            foreach (RelationshipStatType type in Enum.GetValues(typeof(RelationshipStatType)))
                relationships.List.Add(Set(ScriptableObject.CreateInstance<RelationshipStat>(), "_type", type));
            var flags = Asset<FlagCollectionData>(world);
            // The three names are always present and any names passed in are appended; a repeated
            // name gives a second FlagData.
            foreach (string name in new[] { "Alpha_001", "T0002", "S9001" }.Concat(flagNames))
            {
                var flag = ScriptableObject.CreateInstance<FlagData>();
                flag.name = name;
                flags.List.Add(flag);
            }
            // Asset builds the mission data with its fields filled, then _flagsCollection is
            // replaced with a one-element array holding this world's flag collection.
            Set(Asset<MissionManagerData>(world), "_flagsCollection", new[] { flags });
            Asset<SaveSystem>(world);
            return world;
        }

        public static T Asset<T>(Dictionary<Type, ScriptableObject> world) where T : ScriptableObject => (T)Asset(typeof(T), world);

        static ScriptableObject Asset(Type type, Dictionary<Type, ScriptableObject> world)
        {
            // The asset is registered before its fields are filled, so a field referring back to a
            // type under construction gets the same instance instead of recursing forever.
            if (world.TryGetValue(type, out ScriptableObject found)) return found;
            ScriptableObject asset = ScriptableObject.CreateInstance(type);
            world[type] = asset;
            // The walk stops at ScriptableObject, so only fields declared by the asset's own
            // classes are filled.
            for (Type t = type; t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields | BindingFlags.DeclaredOnly))
                {
                    // Fields already holding a value are kept; value-type fields box to non-null
                    // and are never touched.
                    if (f.GetValue(asset) != null) continue;
                    // Strings and delegates are left null.
                    if (typeof(ScriptableObject).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                        f.SetValue(asset, Asset(f.FieldType, world));
                    else if (f.FieldType.IsArray)
                        f.SetValue(asset, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(asset, Activator.CreateInstance(f.FieldType));
                    else if (f.FieldType.IsClass && f.FieldType.IsSerializable && f.FieldType != typeof(string)
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType) && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
                        f.SetValue(asset, Activator.CreateInstance(f.FieldType));
                }
            }
            return asset;
        }
    }
}
