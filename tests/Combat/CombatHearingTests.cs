/*
 * Drives a whole duel through CombatScene with ModWorld attached and checks each line the mod
 * speaks: the opening announcements, the answers to its hotkeys, the combat popups and the
 * surrender line. Queued texts and events are tab-separated records, and the spoken text is the
 * second field, so the assertions split on the tab. The gate must be passed and the scene brought
 * to the first choice before any key is pressed. Each hotkey assertion then reads the event that
 * its own press produced.
 */
using System.Linq;
using Mortal.Combat;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Combat.CombatWorld;

namespace Mortal.Tests.Combat
{
    public class CombatHearingTests
    {
        [Fact]
        public void WhatThePlayerHearsInADuel()
        {
            // The using declaration disposes ModWorld when the test ends, also when an assertion
            // throws.
            using var mod = new ModWorld();
            // With 3 health the enemy's status line is the short "3/3" that the Ctrl+H press below
            // expects.
            var scene = new CombatScene(enemy: enemy => enemy.MaxHealth = enemy.DefaultHealth = 3);
            // A text under the combat UI's ready banner carries the duel-start caption, which is
            // expected to be spoken second, after the mode line.
            var banner = new GameObject("Text", typeof(RectTransform));
            banner.transform.SetParent(((GameObject)Get(CombatUIManager.Instance, "_readyText")).transform, false);
            banner.AddComponent<Text>().text = "決鬥開始";
            mod.PassGate();
            Assert.True(scene.RunUntil(() => scene.Manager.EnableHotKey && scene.AwaitingChoice));
            System.Threading.Thread.Sleep(300);   // the mod reads the combat log at most every 250 ms of real time
            // One frame after the wait lets the log be read, and Take(3) then gets the mode, the
            // banner and the round counter, in that order.
            scene.Step();
            Assert.Equal(new[] { "决斗，普通模式", "決鬥開始", "回合數: 1" }, mod.QueuedTexts().Take(3).Select(q => q.Split('\t')[1]));

            scene.Press(Key.H);
            Assert.StartsWith("selection\tHero，生命 100/100，气力 50/50", mod.Event());
            scene.Press(Key.LeftCtrl, Key.H);
            Assert.StartsWith("selection\tBandit，生命 3/3", mod.Event());
            scene.Press(Key.T);
            Assert.Equal("selection\t普通模式，回合数 1", mod.Event());
            scene.Press(Key.J);
            // Opening the status window takes several frames, so this waits up to 60 frames for
            // its first page to be spoken.
            Assert.True(scene.RunUntil(() => mod.Event() == "selection\t己方，属性，姓名 Hero", 60));
            scene.Press(Key.J);
            Assert.Equal("selection\t战斗状态已关闭", mod.Event());
            scene.Press(Key.F);
            Assert.Equal("selection\t战斗加速已开启", mod.Event());

            // the popups: health and stamina only inside an assist's window
            int before = mod.QueuedTexts().Length;
            // The count taken just before marks where these popups start, so Skip(before) sees
            // only them. This first health popup comes before any support window and has no entry
            // in the expected list.
            Run(scene.Manager.DisplayHealth(-7, scene.Enemy));
            scene.Manager.DisplayMiss(scene.Enemy);
            scene.Manager.DisplayBlockParry(scene.Player);
            scene.Manager.DisplayBlockDodge(scene.Enemy);
            scene.Manager.DisplayPoison(-4, scene.Enemy);
            scene.Manager.DisplayMessage("Enraged", scene.Enemy);
            // A message placed at a position rather than on a fighter is expected as the bare
            // text, with no name in front.
            scene.Manager.DisplayMessage("Rain", Vector3.zero);
            // A support state keyed S800 goes on the player, and its name phrase in CombatScene is
            // Old Master.
            var support = CombatStateEffectTests.State("S800", CombatStateEffectType.常駐, -1);
            Set(support, "_stateType", CombatStateType.Support);
            Run(scene.Player.AddEffect(support.Init(scene.Player.gameObject)));
            var punch = ScriptableObject.CreateInstance<CombatEventActionPunchSupport>();
            Set(punch, "_support", support);
            // Running the support punch action announces the support, and the second health popup
            // after it is then spoken.
            punch.Action(scene.Manager);
            Run(scene.Manager.DisplayHealth(-7, scene.Enemy));
            Assert.Equal(new[] { "Bandit：Miss", "Hero：Parried", "Bandit：Dodged", "Bandit：毒发，生命减少 4", "Bandit：Enraged", "Rain",
                "支援发动，Old Master", "Bandit，生命减少 7" }, mod.QueuedTexts().Skip(before).Select(q => q.Split('\t')[1]));

            // Backspace gives up the duel, and the defeat line is the last text queued.
            scene.Press(Key.Backspace);
            Assert.Equal("selection\t回合制战斗，已认输", mod.Event());
            Assert.Equal("决斗结束，你死了", mod.QueuedTexts().Last().Split('\t')[1]);
        }
    }
}
