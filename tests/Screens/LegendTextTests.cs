/*
 * Opens the story log from the player's story keys and steps through it with the arrow keys,
 * checking that each text line is selected as its own item. Only k1 and k3 have translations, so
 * the entry for k2 yields no line, and the entry for k1 splits at its newline into two lines.
 */
using System.Collections.Generic;
using Lean.Localization;
using Mortal.Core;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Screens.ScreenKit;

namespace Mortal.Tests.Screens
{
    public class LegendTextTests
    {
        [Fact]
        public void StoryLogReadsLineByLineAndSkipsAnEntryWithNoText()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                Ticker();
                Localize("LegendInfo/k1", "第一回 入门\n拜师学艺", "LegendInfo/k3", "第二回 下山");
                var player = ScriptableObject.CreateInstance<PlayerStatManagerData>();
                Set(player, "<StoryKeyList>k__BackingField", new List<string> { "k1", "k2", "k3" });
                var line = Make<Text>(null);
                line.gameObject.SetActive(true);
                var log = Make<LegendInfoPanel>(null);
                // Up to 5000 text items may be created under the content transform.
                Set(log, "_content", Make<Transform>(log.transform), "_textPrefab", line.gameObject, "_maxTextCount", 5000);
                log.gameObject.SetActive(true);

                log.OnPanelOpen();
                // After one step, the first line is selected. Down moves to the second line of k1
                // and then to k3, skipping k2, and Up goes back to 拜师学艺.
                HostLoop.Step();
                Assert.Equal("selection\t第一回 入门", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t拜师学艺", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t第二回 下山", world.Event());
                Press(Key.UpArrow);
                Assert.Equal("selection\t拜师学艺", world.Event());
            }
        }
    }
}
