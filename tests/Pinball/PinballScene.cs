/*
 * Builds the pinball scene for one test. The game's systems are created with DontDestroyOnLoad,
 * the scene controller loads pinball, and then a machine is built in which every reference is set
 * through reflection. PinballManager gets the spring, three triggers, two marbles, fresh flags and
 * its buttons. RollOntoSpring and Drop stand in for the physics engine by sending the private
 * collision messages. Spoken and Queued read what the mod wrote, and Dispose tears down the
 * ModWorld that holds the mod's files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LegendOfMortalAccessibilityMod;
using Lean.Localization;
using Mortal.Core;
using Mortal.Pinball;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Mortal.Tests.Pinball
{
    /// <summary>
    /// Plays the pinball scene's part for one test: the game's systems with the scene controller having loaded the
    /// Pinball scene, the accessibility hub past its gate (test code only), and a machine of three score triggers, two
    /// marbles, six pins and two pillars, wired as the inspector would.
    /// </summary>
    internal sealed class PinballScene : Inspector, IDisposable
    {
        /// <summary>
        /// The mod's world is owned by the scene and is disposed with it.
        /// </summary>
        readonly ModWorld mod = new ModWorld();
        public readonly PinballManager Manager;
        public readonly SpringLauncher2D Spring;
        public readonly ScoreTrigger[] Triggers = new ScoreTrigger[3];
        public readonly Marble[] Marbles = new Marble[2];
        public readonly List<Pin> Pins = new List<Pin>();
        public readonly List<Pillar> Pillars = new List<Pillar>();
        /// <summary>
        /// New flag assets are created for each scene, so tests can read them back after ExitScene.
        /// </summary>
        public readonly FlagData ScoreFlag, BrokenFlag, BrokenCountFlag;

        public PinballScene()
        {
            // The gate is passed before any game object is built, so hooks that fire during
            // start-up are already recorded.
            mod.PassGate();
            LeanLocalization.CurrentLanguage = "zh";
            LeanLocalization.AddTranslation("zh", "Pinball/Score", "分數 {0}");
            LeanLocalization.AddTranslation("zh", "Pinball/Round", "回合 {0}/{1}");
            LeanLocalization.AddTranslation("zh", "Pinball/TotalScore", "總分 {0}");
            Asset<PlayerStatManagerData>();
            foreach (var system in new[] { typeof(SoundManager), typeof(LocalizationManager), typeof(EventSystem), typeof(SceneController) })
                UnityEngine.Object.DontDestroyOnLoad(new GameObject(system.Name).AddComponent(system).gameObject);
            HostLoop.Run(10);
            // The pinball scene is loaded only after the systems have had 10 steps to start.
            SceneController.Instance.LoadPinball();
            HostLoop.Run(10);

            for (int i = 0; i < 6; i++) Pins.Add(Build<Pin>("Pin" + i, true));
            // Set returns its target, so the pillar is numbered and added in one step. The pillars
            // get indices 1 and 2.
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
            // No dismantle object is given to the manager.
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
            // The manager is activated only after every field has been set. The 5 steps let it
            // start.
            Manager.gameObject.SetActive(true);
            HostLoop.Run(5);
        }

        /// <summary>The physics engine's part: the marble rolls onto the spring from above.</summary>
        public void RollOntoSpring(Marble marble)
        {
            // Collision2D exposes no public setters, so the collider, the rigidbody and the
            // private contacts array are filled in through reflection.
            var collision = new Collision2D();
            var type = typeof(Collision2D);
            type.GetProperty("collider").SetValue(collision, (Collider2D)Get(marble, "_collider"));
            type.GetProperty("rigidbody").SetValue(collision, marble.Rigidbody);
            var contact = new ContactPoint2D();
            // The contact is boxed so that SetValue changes the boxed copy, which is then unboxed
            // into the array. Calling SetValue on the struct itself would change a temporary copy,
            // and the normal would be lost.
            object boxed = contact;
            // A normal of (0, -1) describes a contact from above.
            typeof(ContactPoint2D).GetProperty("normal").SetValue(boxed, new Vector2(0f, -1f));
            type.GetField("contacts", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(collision, new[] { (ContactPoint2D)boxed });
            Send(Spring, "OnCollisionEnter2D", collision);
        }

        /// <summary>The physics engine's part: the marble drops into the trigger's hole.</summary>
        public void Drop(Marble marble, ScoreTrigger trigger) => Send(trigger, "OnTriggerEnter2D", (Collider2D)Get(marble, "_collider"));

        /// <summary>
        /// Invokes the target's non-public instance method of that name with the single argument,
        /// the way the engine delivers a message.
        /// </summary>
        static void Send(object target, string message, object argument)
            => target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, new[] { argument });

        /// <summary>Interrupting announcement ("" when none) and the queued lines, as the companion would speak them.</summary>
        public string Spoken() => mod.Spoken();

        /// <summary>
        /// Removes the kind prefix up to the first tab. For example, "queued\t已发射" becomes "已发射".
        /// </summary>
        public string[] Queued() => Array.ConvertAll(mod.QueuedTexts(), line => line.Substring(line.IndexOf('\t') + 1));

        public void Dispose() => mod.Dispose();
    }
}
