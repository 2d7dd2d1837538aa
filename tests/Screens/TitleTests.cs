/*
 * Checks the title screen's navigation state and its readings. OpenSlot and CloseSlot must report
 * the states inactive and root. Arrow keys must stop at the unusable third button. A panel opened
 * over the menu pauses navigation until that panel is closed.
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
    public class TitleTests
    {
        [Fact]
        public void SlotPanelHooksWriteStateAndArrowsSpeakEachUsableTitleButton()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                Events();
                var title = Make<TitleManager>(null);
                Button[] buttons = { MenuButton(title.transform, "启程"), MenuButton(title.transform, "环境设定"), MenuButton(title.transform, "讲经堂") };
                buttons[2].interactable = false;
                // The six panel fields each get their own CanvasGroup under the title.
                Set(title, "_buttons", buttons, "_startButton", buttons[0], "_slotPanel", Panel(title.transform));
                foreach (string panel in new[] { "_chapter", "_missions", "_combat", "_testPanel", "_deletePanel", "_previewPanel" })
                    Set(title, panel, Make<CanvasGroup>(title.transform));
                title.gameObject.SetActive(true);

                // Opening the slot panel reports inactive, and closing it reports root.
                title.OpenSlot();
                Assert.Equal("state\tinactive", world.Event());
                title.CloseSlot();
                Assert.Equal("state\troot", world.Event());

                // Selection starts on the start button, so the first Down reaches 环境设定.
                title.SelectStartButton();
                Press(Key.DownArrow);
                Assert.Equal("selection\t环境设定", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t环境设定", world.Event());
                Press(Key.UpArrow);
                Assert.Equal("selection\t启程", world.Event());

                // A panel over the menu pauses its navigation; closing the panel resumes it.
                title.OnPanelOpen();
                Assert.Equal("state\tinactive", world.Event());
                title.OnPanelClose();
                Assert.Equal("state\troot", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t环境设定", world.Event());
            }
        }
    }
}
