using System;
using System.Collections.Generic;
using Mortal.Combat;
using Lean.Localization;
using Mortal.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using static Mortal.Tests.Combat.CombatWorld;

namespace Mortal.Tests.Combat
{
    // A duel scene as the game's combat scene holds it: the manager, the two sides with their character
    // prefabs, the combat UI, the damage popup pool and the game data assets the code finds by type.
    sealed class CombatScene
    {
        public CombatManager Manager;
        public CombatActionController Player, Enemy;
        public CombatLevel Level;
        public PlayerStatManagerData PlayerStats;
        public readonly List<string> Log = new List<string>();

        public CombatScene(Action<CombatStat> player = null, Action<CombatStat> enemy = null)
        {
            CombatWorld.Reset();
            LeanLocalization.CurrentLanguage = "English";
            foreach (var phrase in Phrases) LeanLocalization.AddTranslation("English", phrase.Key, phrase.Value);
            Application.logMessageReceived += (text, stack, type) => Log.Add(type + ": " + text);

            PlayerStats = ScriptableObject.CreateInstance<PlayerStatManagerData>();
            Known[typeof(PlayerStatManagerData)] = PlayerStats;
            var stats = ScriptableObject.CreateInstance<PlayerStatData>();
            Wire(stats);
            foreach (GameStatType type in Enum.GetValues(typeof(GameStatType)))
            {
                var stat = ScriptableObject.CreateInstance<GameStat>();
                Set(stat, "_type", type);
                Set(stat, "_levelText", new[] { "low", "high" });
                stats.List.Add(stat);
            }
            Set(PlayerStats, "_stats", stats);
            Set(PlayerStats, "_currentSceneKey", "Duel");
            Wire(PlayerStats);
            var flags = ScriptableObject.CreateInstance<FlagCollectionData>();
            Wire(flags);
            foreach (var name in new[] { "C00000", "Z00001", "Alpha_001", "T0002", "E11000" })
            {
                var flag = ScriptableObject.CreateInstance<FlagData>();
                flag.name = name;
                flags.List.Add(flag);
            }
            var missions = ScriptableObject.CreateInstance<MissionManagerData>();
            Known[typeof(MissionManagerData)] = missions;
            Set(missions, "_flagsCollection", new[] { flags });
            Set(missions, "_playerStat", PlayerStats);
            Wire(missions);
            typeof(PlayerStatManagerData).GetProperty("StoryKeyList").SetValue(PlayerStats, new List<string>());   // as a loaded game has it
            var shop = ScriptableObject.CreateInstance<ShopDatabase>();
            Known[typeof(ShopDatabase)] = shop;
            Wire(shop);
            shop.ResetItems();
            Wire(ScriptableObject.CreateInstance<SaveSystem>());
            Build<SoundManager>("Sound");
            Build<SceneController>("Scenes");
            var popup = new GameObject("Popup");
            popup.AddComponent<TMPro.TextMeshPro>();
            Wire(popup.AddComponent<CombatDisplayValue>());
            Build<CombatDisplayValuePool>("Popups", ("_prefab", popup));

            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            Player = Side("Player", player);
            Enemy = Side("Enemy", enemy);
            Known[typeof(CombatActionController)] = Player;
            var ui = Build<CombatUIManager>("CombatUI");
            Known[typeof(CombatUIManager)] = ui;
            Level = ScriptableObject.CreateInstance<CombatLevel>();
            Level.name = "CL_Duel";
            Set(Level, "_enemyStat", Enemy.Stat.Data);
            Wire(Level);
            Set(Level, "_talkingEvent", null);
            var config = ScriptableObject.CreateInstance<CombatLevelConfig>();
            Wire(config);
            config.List.Add(Level);
            var database = ScriptableObject.CreateInstance<CombatStateEffectDatabase>();
            Wire(database);

            Manager = Build<CombatManager>("Combat", ("_levelConfig", config), ("_playerAction", Player), ("_enemyAction", Enemy), ("_effectDatabase", database),
                ("_combatLevel", Level));
        }

        // The phrases of the game's translation tables that the duel formats or announces.
        public static readonly Dictionary<string, string> Phrases = new Dictionary<string, string>
        {
            ["CombatCharacter/Name/Player"] = "Hero", ["CombatCharacter/Name/Enemy"] = "Bandit",
            ["CombatInfo/displayHp"] = "HP {0}", ["CombatInfo/displayMp"] = "MP {0}", ["CombatInfo/staminaLevel"] = "Level {0}",
            ["CombatInfo/poison1"] = "Poison {0}", ["CombatInfo/poison2"] = "Poison {0}", ["CombatInfo/poison3"] = "Poison {0}",
            ["CombatInfo/paralyzed1"] = "Paralysis {0}", ["CombatInfo/paralyzed2"] = "Paralysis {0}", ["CombatInfo/paralyzed3"] = "Paralysis {0}",
            ["CombatInfo/restoreMp"] = "+{0} MP", ["CombatInfo/costMp"] = "-{0} MP", ["CombatInfo/actionHitRate"] = "{0}",
            ["CombatAction/curse"] = "Curse", ["CombatAction/attack"] = "Stab", ["CombatAction/weapon"] = "Dart",
            ["CombatAction/block"] = "Guard", ["CombatAction/ultimate"] = "Ultimate",
            ["CombatInfo/miss"] = "Miss", ["CombatInfo/noDamage"] = "No damage",
        };

        static CombatActionController Side(string name, Action<CombatStat> set)
        {
            var character = new GameObject(name + " Character");
            character.SetActive(false);
            Wire(character.AddComponent<CombatEnemyController>());
            var action = Fighter(name, data =>
            {
                data.CharacterPrefab = character;
                data.CombatAvatar = ScriptableObject.CreateInstance<CombatEnemyAvatar>();
                set?.Invoke(data);
            });
            return action;
        }

        // One frame. The characters' animation clips are not in the repo: their events (strike, damage,
        // end) are played here as the clips would, once an animation has started.
        public void Step()
        {
            foreach (var side in new[] { Player, Enemy })
            {
                var character = side.Character;
                if (character != null && character.CheckAnimationProcessing())
                {
                    character.TakeDamage(0);
                    character.StartCoroutine(character.HandleDamage());
                    character.SetAnimationEnd();
                }
            }
            HostLoop.Step();
        }

        public bool RunUntil(Func<bool> done, int maxFrames = 20000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Step();
            }
            return done();
        }
    }
}
