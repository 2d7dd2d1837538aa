using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LegendOfMortalAccessibilityMod;
using Lean.Localization;
using Mortal.Core;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Mortal.Tests.Free
{
    /// <summary>
    /// Plays the free-mode scene's part for one test: the game's systems (stats, missions, sound, scenes, text), the
    /// accessibility hub past its gate (test code only), and the inspector's wiring.
    /// </summary>
    internal sealed class FreeScene : Inspector, IDisposable
    {
        readonly ModWorld mod = new ModWorld();
        public readonly PlayerStatManagerData Player;
        public readonly MissionManagerData Missions;

        public FreeScene()
        {
            mod.PassGate();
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

        /// <summary>The text of the last interrupting announcement ("" when none).</summary>
        public string Spoken() => mod.Spoken();

        public void Dispose() => mod.Dispose();
    }
}
