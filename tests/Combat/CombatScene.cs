/*
 * Builds a complete duel in the shared CombatWorld and gives tests the controls to drive it. The
 * constructor registers and wires the game data assets, then creates both sides, the combat UI
 * with its status window, the level and the effect database. The CombatManager comes last, since
 * it takes the level, both sides and the database. Tests then advance the duel with Step, which
 * plays each character's clip events itself and then moves the host loop one 0.05 s frame.
 * RunUntil, Press and Choose are built on Step.
 */
using System;
using System.Collections.Generic;
using Mortal.Combat;
using Lean.Localization;
using Mortal.Core;
using UnityEngine;
using System.Reflection;
using LegendOfMortalAccessibilityMod;
using UnityEngine.InputSystem;
using static Mortal.Tests.Combat.CombatWorld;

namespace Mortal.Tests.Combat
{
    // A duel scene as the game's combat scene holds it: the manager, the two sides with their character
    // prefabs, the combat UI, the damage popup pool and the game data assets the code finds by type.
    sealed class CombatScene
    {
        public CombatManager Manager;
        /// <summary>
        /// The two sides' action controllers; Player is also the instance registered in Known under
        /// CombatActionController.
        /// </summary>
        public CombatActionController Player, Enemy;
        public CombatLevel Level;
        public PlayerStatManagerData PlayerStats;

        /// <summary>
        /// The optional callbacks adjust each side's data before its fighter is built; null keeps
        /// the defaults.
        /// </summary>
        public CombatScene(Action<CombatStat> player = null, Action<CombatStat> enemy = null)
        {
            CombatWorld.Reset();
            // Brave mode is static, so it is switched off here in case another test left it on.
            SystemSettings.SetBraveMode(false);
            LeanLocalization.CurrentLanguage = "English";
            // Every phrase is added under English, the current language, so the formatted lines
            // come out with the names and words listed below.
            foreach (var phrase in Phrases) LeanLocalization.AddTranslation("English", phrase.Key, phrase.Value);

            PlayerStats = ScriptableObject.CreateInstance<PlayerStatManagerData>();
            Known[typeof(PlayerStatManagerData)] = PlayerStats;
            var stats = ScriptableObject.CreateInstance<PlayerStatData>();
            Wire(stats);
            // Every GameStatType gets a stat with two level texts and a maximum of 999, so any
            // stat that the combat code or a test reads exists.
            foreach (GameStatType type in Enum.GetValues(typeof(GameStatType)))
            {
                var stat = ScriptableObject.CreateInstance<GameStat>();
                Set(stat, "_type", type);
                Set(stat, "_levelText", new[] { "low", "high" });
                Set(stat, "_max", 999);
                stats.List.Add(stat);
            }
            Set(PlayerStats, "_stats", stats);
            Set(PlayerStats, "_currentSceneKey", "Duel");
            Wire(PlayerStats);
            var flags = ScriptableObject.CreateInstance<FlagCollectionData>();
            Wire(flags);
            // Only the flags in this list can be read through Flag. CombatRoundTests uses C00000
            // for the result and expects Z00001 to be 0.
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
            // The shop items are reset only after the shop is registered and wired.
            shop.ResetItems();
            Wire(ScriptableObject.CreateInstance<SaveSystem>());
            Build<SoundManager>("Sound");
            Build<SceneController>("Scenes");
            // The popup prefab carries a TextMeshPro and a wired CombatDisplayValue; the popup
            // pool takes it as its prefab.
            var popup = new GameObject("Popup");
            popup.AddComponent<TMPro.TextMeshPro>();
            Wire(popup.AddComponent<CombatDisplayValue>());
            Build<CombatDisplayValuePool>("Popups", ("_prefab", popup));

            new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
            // Both sides are built before the UI and the manager, which take them.
            Player = Side("Player", player);
            Enemy = Side("Enemy", enemy);
            Known[typeof(CombatActionController)] = Player;
            var ui = Build<CombatUIManager>("CombatUI");
            Known[typeof(CombatUIManager)] = ui;
            // the status window: its two pages hold the two sides' status panels
            var window = ((Component)Get(ui, "_statusPanel")).gameObject;
            window.SetActive(false);
            // The window is inactive while the status component is added and wired. Unity runs
            // Awake only on activation, so Awake sees the wired fields and both pages with
            // _hideWhenStart off.
            var status = window.AddComponent<CombatStatusPanel>();
            Set(status, "_commonPanel", Get(ui, "_statusPanel"));
            Wire(status);
            Set(Get(status, "_playerPanel"), "_hideWhenStart", false);   // the window shows one page on open
            Set(Get(status, "_enemyPanel"), "_hideWhenStart", false);
            window.SetActive(true);
            ((UnityEngine.Events.UnityEvent)Get(Get(ui, "_statusPanel"), "_openResponse")).AddListener(status.OnPanelOpen);
            ((Component)Get(Player, "_characterStatus")).transform.SetParent(((Component)Get(status, "_playerPanel")).transform, false);
            ((Component)Get(Enemy, "_characterStatus")).transform.SetParent(((Component)Get(status, "_enemyPanel")).transform, false);
            Level = ScriptableObject.CreateInstance<CombatLevel>();
            Level.name = "CL_Duel";
            Set(Level, "_enemyStat", Enemy.Stat.Data);
            Wire(Level);
            // Set after Wire, so the level's talking event stays null.
            Set(Level, "_talkingEvent", null);
            var config = ScriptableObject.CreateInstance<CombatLevelConfig>();
            Wire(config);
            config.List.Add(Level);
            var database = ScriptableObject.CreateInstance<CombatStateEffectDatabase>();
            Wire(database);

            // the player's health comes from the life stat, one point each
            var life = ScriptableObject.CreateInstance<GameStatRateConvertData>();
            Set(life, "_statData", stats.Get(GameStatType.體力));
            var health = ScriptableObject.CreateInstance<StatConvertCollectionData>();
            Wire(health);
            health.List.Add(life);
            // With one health per life point, this gives the player 100 health (the "100/100" in
            // CombatHearingTests).
            SetPlayerStat(GameStatType.體力, 100);

            // Built last, since its fields take the level config, the player's health conversion,
            // both sides, the database and the level.
            Manager = Build<CombatManager>("Combat", ("_levelConfig", config), ("_playerTotalHealth", new[] { health }), ("_playerAction", Player), ("_enemyAction", Enemy), ("_effectDatabase", database),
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
            ["CombatAction/block"] = "Guard", ["CombatAction/ultimate"] = "Ultimate", ["CombatAction/idle"] = "Idle",
            ["CombatInfo/combo"] = "{0} hits", ["CombatInfo/miss"] = "Miss", ["CombatInfo/parrySuccess"] = "Parried",
            ["CombatInfo/dodgeSuccess"] = "Dodged", ["CombatSkill/Name/S800"] = "Old Master", ["CombatInfo/noDamage"] = "No damage",
        };

        // One key press: down for a frame, then up.
        public void Press(params Key[] keys)
        {
            // Keys are held through one Step and released through the next, so input read once per
            // frame sees both the press and the release. Several keys go down together, as in
            // Ctrl+H.
            foreach (var key in keys) Keyboard.current.SetKey(key, true);
            Step();
            foreach (var key in keys) Keyboard.current.SetKey(key, false);
            Step();
        }

        /// <summary>
        /// Writes the stat's private value directly.
        /// </summary>
        public void SetPlayerStat(GameStatType type, int value) => Set(PlayerStats.Stats.Get(type), "_value", value);

        public FlagData Flag(string name) => MissionManagerData.Instance.GetFlag(name);

        // The action buttons are up, waiting for the player.
        public bool AwaitingChoice =>
            ((CanvasGroup)Get(Get(CombatUIManager.Instance, "_actionPanel"), "_canvasGroup")).interactable;

        // The player presses one of the action buttons.
        public void Choose(string button) =>
            ((CombatActionButton)Get(Get(CombatUIManager.Instance, "_actionPanel"), button)).OnSubmit(null);

        /// <summary>
        /// The character is inactive while its controller is added and wired, so that component's
        /// Awake sees wired fields. Fighter then builds the side with this character as its prefab
        /// and an empty avatar. The caller's adjustments run last, so they win over these settings.
        /// </summary>
        static CombatActionController Side(string name, Action<CombatStat> set)
        {
            var character = new GameObject(name + " Character");
            character.SetActive(false);
            Wire(character.AddComponent<CombatEnemyController>());
            character.SetActive(true);
            var action = Fighter(name, data =>
            {
                data.CharacterPrefab = character;
                data.CombatAvatar = ScriptableObject.CreateInstance<CombatEnemyAvatar>();
                set?.Invoke(data);
            });
            return action;
        }

        // One frame. The characters' animation clips are not in the repo: what their events do is played here
        // once a clip has started: a strike clip (attack, weapon, ultimate) lands its hit and deals its damage,
        // and every clip ends.
        public void Step()
        {
            foreach (var side in new[] { Player, Enemy })
            {
                var character = side.Character;
                // Sides with no character, or no clip in progress, are skipped.
                if (character == null || !character.CheckAnimationProcessing()) continue;
                var clip = (string)Get(character, "_currentAnimState");
                if (clip == "Attack" || clip == "Weapon" || clip == "Ultimate")
                {
                    // For a strike clip, the hit events run here: TakeDamage with 0, then the
                    // HandleDamage coroutine started on the character.
                    character.TakeDamage(0);
                    character.StartCoroutine(character.HandleDamage());
                }
                // Every running clip is marked finished in the same frame, so one Step ends each
                // animation.
                character.SetAnimationEnd();
            }
            // Each frame is 0.05 s, so RunUntil's default of 20000 frames is 1000 s of game time.
            HostLoop.Step(0.05f);
        }

        /// <summary>
        /// The condition is checked before each frame and once more after the last one. A condition
        /// that is already true costs no frame, and false comes back only when it still fails after
        /// maxFrames frames.
        /// </summary>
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
