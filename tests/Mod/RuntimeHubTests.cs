/*
 * Calls the accessibility runtime's notification hooks directly, after ModWorld.PassGate has
 * opened its gate, and reads back what was written. Interrupting events land in a single event
 * file that each write overwrites. Queued lines are appended and read through QueuedTexts. Each
 * record is a kind and a text separated by a tab.
 */
using System.IO;
using LegendOfMortalAccessibilityMod;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Mortal.Tests.Mod
{
    /// <summary>The hub's own jobs, behind the gate.</summary>
    public class RuntimeHubTests
    {
        [Fact]
        public void SelectionOverwritesTheEventAndDropsARepeat()
        {
            using (ModWorld world = new ModWorld())
            {
                world.PassGate();
                Button start = Button(null, "启程");
                Button exit = Button(null, "归隐山林");

                // Each selection overwrites the event file, so only the latest one can be read
                // back.
                AccessibilityRuntime.NotifySelection(start);
                Assert.Equal("selection\t启程", world.Event());
                AccessibilityRuntime.NotifySelection(exit);
                Assert.Equal("selection\t归隐山林", world.Event());

                // The file is deleted first so that the repeated selection's absence can be seen.
                // The repeat filter drops it, and no file appears.
                File.Delete(world.EventPath);
                AccessibilityRuntime.NotifySelection(exit);
                Assert.False(File.Exists(world.EventPath));
            }
        }

        [Fact]
        public void CombatResultsAppendQueuedLinesAndARepeatWithinThreeSecondsIsDropped()
        {
            using (ModWorld world = new ModWorld())
            {
                world.PassGate();
                // The three calls run back to back, so the second win falls inside the repeat
                // window and is dropped. The loss has different text and is queued.
                AccessibilityRuntime.NotifyCombatGameOver(true);
                AccessibilityRuntime.NotifyCombatGameOver(true);
                AccessibilityRuntime.NotifyCombatGameOver(false);

                Assert.Equal(new[] { "queued\t决斗结束，你赢了", "queued\t决斗结束，你死了" }, world.QueuedTexts());
            }
        }

        [Fact]
        public void RootMenuHooksWriteStateRecords()
        {
            using (ModWorld world = new ModWorld())
            {
                world.PassGate();
                GameObject title = new GameObject("TitleManager");

                // Showing the root menu writes the state root. Hiding it writes inactive. A closed
                // title sub-panel brings root back.
                AccessibilityRuntime.NotifyRootMenuActive(title.transform);
                Assert.Equal("state\troot", world.Event());
                AccessibilityRuntime.NotifyRootMenuInactive();
                Assert.Equal("state\tinactive", world.Event());
                AccessibilityRuntime.NotifyTitleSubPanelState(false);
                Assert.Equal("state\troot", world.Event());
            }
        }

        [Fact]
        public void GameMessageIsQueuedAndABlankOneIsNot()
        {
            using (ModWorld world = new ModWorld())
            {
                world.PassGate();
                // A message that is only whitespace is dropped. Game messages go only to the
                // queue, never to the event file.
                AccessibilityRuntime.NotifyGameMessage("  ");
                AccessibilityRuntime.NotifyGameMessage("获得 银两 100");

                Assert.Equal(new[] { "queued\t获得 银两 100" }, world.QueuedTexts());
                Assert.False(File.Exists(world.EventPath));
            }
        }

        [Fact]
        public void ResetClearsTheRepeatFilterAndTheDamageToggle()
        {
            using (ModWorld world = new ModWorld())
            {
                world.PassGate();
                Button start = Button(null, "启程");
                AccessibilityRuntime.NotifySelection(start);
                // The first toggle turns the damage announcement on and returns true.
                Assert.True(AccessibilityRuntime.ToggleRealtimeDamageAnnouncement());

                // After Reset, the same selection is written again, and the toggle once more
                // returns true. Both the repeat filter and the toggle state have been cleared.
                AccessibilityRuntime.Reset();
                File.Delete(world.EventPath);
                AccessibilityRuntime.NotifySelection(start);

                Assert.Equal("selection\t启程", world.Event());
                Assert.True(AccessibilityRuntime.ToggleRealtimeDamageAnnouncement());
            }
        }
    }
}
