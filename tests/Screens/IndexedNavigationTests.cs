/*
 * Checks the tab rows that Q and E step through, for both a button row and a toggle row, and reads
 * the selection events each move writes to the hub.
 */
using Mortal.Core;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Screens.ScreenKit;

namespace Mortal.Tests.Screens
{
    /// <summary>The tab rows stepped with Q and E: the game notifies the hub of each move.</summary>
    public class IndexedNavigationTests
    {
        /// <summary>
        /// Name-value pairs passed to Make, binding the row's previous action to q and its next
        /// action to e.
        /// </summary>
        static object[] Actions() => new object[] { "_previousAction", Action("<Keyboard>/q"), "_nextAction", Action("<Keyboard>/e") };

        static InputActionReference Action(string binding)
        {
            // The action is named after its binding and enabled here, so that key presses reach it
            // without the row having to enable it.
            var action = new InputAction(binding, binding);
            action.Enable();
            return InputActionReference.Create(action);
        }

        [Fact]
        public void ButtonRowSpeaksTheButtonItClicksAndSkipsAnUnusableOne()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                var row = Make<ButtonNavigationInputAction>(null, Actions());
                Button[] buttons = { Button(row.transform, "武学"), Button(row.transform, "物品"), Button(row.transform, "人物") };
                // The middle button is made unusable.
                buttons[1].interactable = false;
                Set(row, "_buttons", buttons);
                row.gameObject.SetActive(true);

                Press(Key.E);
                // The first E press writes no event. The second writes 人物, and two Q presses
                // return to 武学.
                Assert.Equal("", world.Event());
                Press(Key.E);
                Assert.Equal("selection\t人物", world.Event());
                Press(Key.Q);
                Press(Key.Q);
                Assert.Equal("selection\t武学", world.Event());
            }
        }

        [Fact]
        public void ToggleRowSpeaksTheToggleItTurnsOnAndStopsBeforeAnUnusableOne()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                var row = Make<ToggleNavigationInputAction>(null, Actions());
                Toggle Tab(string label)
                {
                    Toggle toggle = Make<Toggle>(row.transform);
                    Make<Text>(toggle.transform).text = label;
                    return toggle;
                }
                Toggle[] toggles = { Tab("结局"), Tab("死法"), Tab("成就") };
                // The last toggle is made unusable.
                toggles[2].interactable = false;
                Set(row, "_toggleButtons", toggles);
                row.gameObject.SetActive(true);

                Press(Key.E);
                // Each toggle that is turned on is spoken with its label followed by 已开启.
                Assert.Equal("selection\t死法 已开启", world.Event());
                Assert.True(toggles[1].isOn);
                Press(Key.E);
                // E pressed on 死法 does not move to the unusable 成就, which stays off.
                Assert.False(toggles[2].isOn);
                Press(Key.Q);
                Assert.Equal("selection\t结局 已开启", world.Event());
            }
        }
    }
}
