using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using LegendOfMortalAccessibilityMod;
using Mortal.Battle;
using Mortal.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace Mortal.Tests.Battle
{
    // Sets what a scene or an asset would hold: the battle classes keep their references in private serialized fields.
    static class BattleWorld
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static T Asset<T>(params (string field, object value)[] set) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            foreach (var (field, value) in set) Set(asset, field, value);
            return asset;
        }

        // A GameObject holding the given components (added while inactive, so Awake runs once all are there and
        // wired): every serialized field left empty gets what the serializer or a scene would give it.
        public static GameObject Build(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var t in components) Wire(go.AddComponent(t), 3);
            return go;
        }

        public static void Wire(object o, int depth)
        {
            for (var t = o.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsStatic) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    var current = f.GetValue(o);
                    if (current != null && !(current is Object uo && uo == null)) continue;
                    var value = Make(f.FieldType, o as Component, depth);
                    if (value != null) f.SetValue(o, value);
                }
        }

        static object Make(Type t, Component owner, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (depth <= 0 || t.IsAbstract || t.IsInterface) return null;
            // a fighter is not made up for a panel or manager that points at one: it gets the live one, if any
            if (typeof(Character).IsAssignableFrom(t) || typeof(PlayerCharacter).IsAssignableFrom(t) || typeof(PlayerController).IsAssignableFrom(t))
                return Object.FindObjectsOfType(t).FirstOrDefault();
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                var go = new GameObject(t.Name);
                go.SetActive(false);
                go.AddComponent<RectTransform>();              // panels place themselves by their anchored position
                if (owner != null) go.transform.SetParent(owner.transform, false);
                if (t == typeof(GameObject)) { go.SetActive(true); return go; }
                var c = t == typeof(Transform) ? go.transform : go.AddComponent(t);
                Wire(c, depth - 1);
                go.SetActive(true);
                return c;
            }
            if (t == typeof(InputActionAsset) && input != null) return input;
            if (typeof(ScriptableObject).IsAssignableFrom(t))
            {
                var so = ScriptableObject.CreateInstance(t);
                Wire(so, depth - 1);
                return so;
            }
            if (t.IsClass && t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null && t.Assembly != typeof(Object).Assembly)
            {
                var v = Activator.CreateInstance(t);
                Wire(v, depth - 1);
                return v;
            }
            return null;
        }

        static InputActionAsset input;   // the battle's one asset, which every panel reading input is given

        // The battle's input: the Player map GameLevelManager and PlayerController look up.
        public static InputActionAsset Input()
        {
            var asset = input = ScriptableObject.CreateInstance<InputActionAsset>();
            var ui = asset.AddActionMap("UI");
            ui.AddAction("Submit").AddBinding("<Keyboard>/enter");
            ui.AddAction("Click");
            var player = asset.AddActionMap("Player");
            player.AddAction("Move").AddCompositeBinding("2DVector", "up", "<Keyboard>/upArrow", "down", "<Keyboard>/downArrow", "left", "<Keyboard>/leftArrow", "right", "<Keyboard>/rightArrow");
            const string keys = "Keyboard&Mouse";
            player.AddAction("Dodge").AddBinding("<Keyboard>/space", keys);
            player.AddAction("Attack1").AddBinding("<Keyboard>/z", keys);
            player.AddAction("Attack2").AddBinding("<Keyboard>/x", keys, "Press(behavior=1)");
            player.AddAction("Talk").AddBinding("<Keyboard>/c", keys);
            player.AddAction("Menu").AddBinding("<Keyboard>/escape", keys);
            player.AddAction("Skill1").AddBinding("<Keyboard>/q", keys);
            return asset;
        }

        // A live battle manager (Instance) with its panels and data wired as the scene would hold them.
        public static GameLevelManager Manager(InputActionAsset input = null, GameObject player = null)
        {
            new GameObject("Localization").AddComponent<LocalizationManager>();
            Build("SoundManager", typeof(SoundManager)).SetActive(true);
            Build("Camera", typeof(Cinemachine.CinemachineVirtualCamera), typeof(CameraShake)).SetActive(true);
            new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem));
            var go = new GameObject("GameLevelManager");
            go.SetActive(false);
            var manager = go.AddComponent<GameLevelManager>();
            Set(manager, "_inputActionAsset", input ?? Input());
            if (player != null)
            {
                Set(manager, "_player", player.GetComponent<Character>());
                Set(manager, "_playerController", player.GetComponent<PlayerController>());
            }
            Wire(manager, 3);
            go.SetActive(true);
            Pool<DamagePopupPool>(typeof(TMPro.TextMeshPro), typeof(DamagePopup));
            var effects = Build("EffectManager", typeof(EffectManager));
            Set(effects.GetComponent<EffectManager>(), "_bloodSprayEffect", Vfx());
            Set(effects.GetComponent<EffectManager>(), "_bloodEffect", Vfx());
            Set(effects.GetComponent<EffectManager>(), "_particleSystemPoolPrefab", Prefab(typeof(CallbackParticleSystemPool)));
            effects.SetActive(true);
            return manager;
        }

        // An object pool whose prefab holds the given components.
        public static T Pool<T>(params Type[] prefab) where T : Component
        {
            var go = Build(typeof(T).Name, typeof(T));
            Set(go.GetComponent<T>(), "_prefab", Prefab(prefab));
            go.SetActive(true);
            return go.GetComponent<T>();
        }

        public static GameObject Vfx() => Prefab(typeof(ParticleSystem), typeof(CallbackParticleSystem));

        // A prefab: active itself (so a copy wakes when instantiated) but kept on an inactive shelf, out of play.
        public static GameObject Prefab(params Type[] components)
        {
            var shelf = new GameObject("Prefabs");
            shelf.SetActive(false);
            var go = Build(components[components.Length - 1].Name, components);
            go.transform.SetParent(shelf.transform, false);
            go.SetActive(true);
            return go;
        }

        // A fighter as its prefab holds it: the shared character components, then the given ones (NpcCharacter,
        // PlayerCharacter, a state machine...). Left inactive so a test can set fields before Awake.
        public static GameObject Fighter(string name, EntityType type, int health, params Type[] more)
        {
            var types = new List<Type> { typeof(Entity), typeof(CharacterHealth), typeof(CharacterMovement), typeof(CharacterController),
                typeof(CharacterUI), typeof(CharacterStateEffect), typeof(CharacterMana), typeof(Character) };
            types.AddRange(more);
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var t in types) go.AddComponent(t);
            // the animated body: its animator, and the animation events every part of the fighter listens to
            var body = new GameObject("Body");
            body.transform.SetParent(go.transform, false);
            body.AddComponent<Animator>();
            body.AddComponent<SpriteRenderer>();
            var eventType = typeof(CharacterAnimationEvent);   // the most derived one the fighter's parts ask for
            foreach (var t in more)
                for (var b = t; b.Assembly != typeof(Object).Assembly; b = b.BaseType)
                    foreach (var f in b.GetFields(All))
                        if (eventType.IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract) eventType = f.FieldType;
            var parts = new Component[] { body.AddComponent<CharacterAnimation>(), body.AddComponent(eventType) };
            Wire(parts[0], 2);
            foreach (var c in go.GetComponents<Component>())
                for (var t = c.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(All))
                        foreach (var part in parts)
                            if (f.FieldType.IsInstanceOfType(part) && f.GetCustomAttribute<SerializeField>() != null) f.SetValue(c, part);
            Set(go.GetComponent<Entity>(), "_originType", type);
            Set(go.GetComponent<CharacterHealth>(), "_defaultHealth", Asset<HealthData>(("_health", health)));
            Set(go.GetComponent<Character>(), "_defenceLevel", Asset<DefenceLevelData>(("_levelData", new[] { 0f })));
            foreach (var c in go.GetComponents<Component>())   // parts of one prefab point at each other
                for (var t = c.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(All))
                        if (f.GetCustomAttribute<SerializeField>() != null && f.GetValue(c) == null && typeof(Component).IsAssignableFrom(f.FieldType)
                            && go.GetComponent(f.FieldType) != null) f.SetValue(c, go.GetComponent(f.FieldType));
            Set(go.GetComponent<CharacterMana>(), "_maxMana", Asset<ManaData>(("_mana", 100)));
            var npc = go.GetComponent<NpcCharacter>();
            if (npc != null) Set(npc, "_relaxWaterData", Asset<RelaxWaterLevelData>(("_levelData", new[] { new RelaxWaterStat() })));
            foreach (var c in go.GetComponents<Component>()) Wire(c, 3);
            return go;
        }

        // The game's data a battle reads and saves: the player's stats (with the silver the result credits), missions,
        // shop and the save system, as a loaded game holds them; scene key "Test".
        public static PlayerStatManagerData Game()
        {
            var stats = ScriptableObject.CreateInstance<PlayerStatManagerData>();
            Wire(stats, 3);
            Set(stats, "<StoryKeyList>k__BackingField", new List<string>());   // as a loaded game leaves it
            stats.SetSceneKey("Test");
            Lean.Localization.LeanLocalization.CurrentLanguage = "en";
            Lean.Localization.LeanLocalization.AddTranslation("en", "System/BattleGetMoney", "Silver: {0}");
            var money = Asset<GameStat>(("_type", GameStatType.銀兩), ("_max", 9999));
            stats.Stats.List.Add(money);
            var alpha = Asset<FlagData>();
            alpha.name = "Alpha_001";
            var flags = Asset<FlagCollectionData>(("_list", new List<FlagData> { alpha }));
            var missions = Asset<MissionManagerData>(("_playerStat", stats), ("_flagsCollection", new[] { flags }));
            Wire(missions, 3);
            var shop = Asset<ShopDatabase>();
            Wire(shop, 3);
            shop.ResetItems();
            Wire(Asset<SaveSystem>(("_playerStat", stats), ("_missionData", missions), ("_shopDatabase", shop)), 3);
            return stats;
        }

        // A side's spawner and its formation of spawn points, as the level's prefabs hold them.
        public static (GameObject spawner, GameObject points) Side(int points, params GameObject[] npcs)
        {
            var spawner = Prefab(typeof(NpcSpawner));
            foreach (var npc in npcs) spawner.GetComponent<NpcSpawner>().NpcPresets.Add(new NpcSpawnPreset { Prefab = npc });
            var formation = Prefab(typeof(Transform));
            for (int i = 0; i < points; i++) new GameObject("Point", typeof(CharacterSpawnPoint)).transform.SetParent(formation.transform, false);
            return (spawner, formation);
        }

        // Level "BL_Test": one friend (no one spawned for it) against the given enemy on one spawn point.
        public static BattleLevel Level(GameObject enemy, params (string field, object value)[] set)
        {
            var friends = Side(1);
            var enemies = Side(1, enemy);
            var neutrals = Side(0);
            var level = Asset<BattleLevel>(("_friendUsePeople", true), ("_friendPeople", 1), ("_enemyUsePeople", true), ("_enemyPeople", 1),
                ("_friendSpawnerPrefab", friends.spawner), ("_friendSpawnPointsPrefab", friends.points),
                ("_enemySpawnerPrefab", enemies.spawner), ("_enemySpawnPointsPrefab", enemies.points),
                ("_neutralSpawnerPrefab", neutrals.spawner), ("_neutralSpawnPointsPrefab", neutrals.points));
            foreach (var (field, value) in set) Set(level, field, value);
            Wire(level, 2);
            level.name = "BL_Test";
            return level;
        }

        // The battle scene: the game's data, the scene's managers and the level manager, which starts the level on its
        // first frame (the player is made live first, as the scene holds it).
        public static GameLevelManager StartBattle(InputActionAsset input, GameObject player, BattleLevel level)
        {
            Game();
            Build("SceneController", typeof(SceneController)).SetActive(true);
            Build("NpcManager", typeof(NpcManager)).SetActive(true);
            Build("SkillManager", typeof(SkillManager)).SetActive(true);
            player.SetActive(true);
            var manager = Manager(input, player);
            Set(manager, "_levelConfig", Asset<BattleLevelConfig>(("_list", new List<BattleLevel> { level })));
            Set(manager, "_characterReadyTime", 0.1f);
            Set(manager, "_playerCameraTime", 0.1f);
            Set(manager, "_videoPlayer", null);
            return manager;
        }

        // Skill slot 1 (key Q) holding the shield skill: its data, the skill prefab, and the slot's button, set up by the
        // live SkillManager for the live player.
        public static SkillButton ShieldSkill(InputActionAsset input)
        {
            var skill = Prefab(typeof(PlayerShield_001));
            Set(skill.GetComponent<PlayerShield_001>(), "_cutIn", false);
            Set(skill.GetComponent<PlayerShield_001>(), "_zoomOut", false);
            var data = Asset<BattleSkillData>(("_key", "shield"), ("_cooldownTime", 2f), ("_prefab", skill), ("_cutInPrefab", Prefab(typeof(Animator), typeof(SkillCutPanel))));
            PlayerStatManagerData.Instance.SetPlayerBattleSkill(1, "shield");
            Build("PlayerInputController", typeof(PlayerInputController)).SetActive(true);
            var buttonGo = Build("SkillButton", typeof(SkillButton));
            var button = buttonGo.GetComponent<SkillButton>();
            Set(button, "_inputActionPath", "Player/Skill1");
            buttonGo.SetActive(true);
            var skills = SkillManager.Instance;
            var player = Object.FindObjectOfType<PlayerCharacter>();
            Set(skills, "_dataList", Asset<BattleSkillDataCollection>(("_list", new List<BattleSkillData> { data })));
            Set(skills, "_button_1", button);
            Set(skills, "_playerTransform", player.transform);
            Set(skills, "_playerController", player.Controller);
            input.FindAction("Player/Skill1").Enable();     // the player's input map is on, as PlayerInput leaves it
            skills.Setup();
            return button;
        }

        public static IState State(CharacterStateMachine machine) => ((StateMachine)Get(machine, "_stateMachine")).CurrentState;

        public static void StepUntil(Func<bool> done, int frames = 600)
        {
            for (int i = 0; i < frames && !done(); i++) HostLoop.Step();
            Xunit.Assert.True(done());
        }

        // The player's fighter, reading the battle's input.
        public static GameObject Player(InputActionAsset input)
        {
            var go = Fighter("Player", EntityType.Player, 100, typeof(PlayerCharacter), typeof(PlayerController), typeof(PlayerStateMachine));
            Set(go.GetComponent<PlayerController>(), "_inputActionAsset", input);
            return go;
        }
    }
}
