/*
 * Checks how the load screen reads by keyboard, with one binary GameSave written as manual slot 2
 * under the world root. Slot builds a save row as the slot prefab holds it, and the test uses it
 * for both the prefab and the recent-save row. Arrow movement comes from a composite move action
 * on an InputSystemUIInputModule. The test checks that the empty slot 1 reads as empty and ignores
 * Delete. The saved slot 2 reads its localized year and time, and Delete on it opens the delete
 * prompt.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Mortal.Core;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Screens.ScreenKit;

namespace Mortal.Tests.Screens
{
    public class LoadScreenTests
    {
        /// <summary>A save row as the slot prefab holds it: labels, a slot button that reports its slot, a delete button.</summary>
        static T Slot<T>(Transform parent) where T : LoadSlotPanel
        {
            T slot = Make<T>(parent);
            // This one MenuButton is both the row's _button and the object that carries its
            // LoadGameSlot.
            Button button = MenuButton(slot.transform, "");
            return Set(slot, "_slotText", Make<Text>(slot.transform), "_titleText", new[] { Make<Text>(slot.transform) },
                "_timeText", new[] { Make<Text>(slot.transform) }, "_button", button, "_deleteButton", Button(slot.transform, "删除"),
                "_focusObj", Make<Transform>(slot.transform).gameObject, "_newGamePlusIcon", Make<Transform>(slot.transform).gameObject,
                "_loadGameSlot", button.gameObject.AddComponent<LoadGameSlot>());
        }

        [Fact]
        public void ArrowsReadEachSlotAndDeleteOpensThePromptOnlyForASavedOne()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                Application.persistentDataPath = world.Root;
                Directory.CreateDirectory(Path.Combine(world.Root, "Save"));
                // Only slot 2 has a file, so slot 1 stays empty; CurrentYear 1 is shown through
                // System/Number_1.
                using (Stream file = File.Create(Path.Combine(world.Root, "Save", "Save_002.dat")))
                    new BinaryFormatter().Serialize(file, new GameSave { TimeTick = new DateTime(2026, 1, 2, 3, 4, 5).Ticks, CurrentYear = 1 });
                // The slot label and year formats use {0} placeholders, which the panel fills with
                // the slot number and the localized year.
                Localize("System/SaveSlotText", "存档{0}", "System/GameTimeText", "第{0}年", "System/Number_1", "一");
                ScriptableObject.CreateInstance<SaveSystem>();
                Ticker();
                var move = new InputAction("move");
                // The composite maps the four arrow keys to up, down, left and right, so the UI
                // module moves selection between slots.
                move.AddCompositeBinding("2DVector", "up", "<Keyboard>/upArrow", "down", "<Keyboard>/downArrow",
                    "left", "<Keyboard>/leftArrow", "right", "<Keyboard>/rightArrow");
                Events().gameObject.AddComponent<InputSystemUIInputModule>().move = InputActionReference.Create(move);

                var prefab = Slot<LoadSlotPanel>(null);
                // The prefab is active, so every slot instantiated from it starts active.
                prefab.gameObject.SetActive(true);
                var screen = Make<LoadGamePanel>(null);
                CommonPanel prompt = Panel(screen.transform);
                Make<Text>(prompt.transform).text = "确定删除此存档？";
                // _slotCount 2 gives manual rows 001 and 002, and the prompt becomes the panel's
                // _deletePanel.
                Set(screen, "_deleteAction", InputActionReference.Create(new InputAction("delete")), "_slotCount", 2,
                    "_autoSaveSlot", new AutoSaveSlotPanel[0], "_recentSavePanel", Slot<RecentSaveSlotPanel>(screen.transform),
                    "_slotPrefab", prefab.gameObject, "_slotContainer", Make<Transform>(screen.transform), "_deletePanel", prompt,
                    "_cancelDeleteButton", Button(prompt.transform, "取消"), "_closeButton", Make<InputButton>(screen.transform));
                screen.gameObject.SetActive(true);
                HostLoop.Step();

                screen.OnPanelOpen();
                Press(Key.RightArrow);
                // Slot 1 has no save, so its row reads as empty.
                Assert.Equal("selection\t手动存档 存档001 无资料", world.Event());
                Press(Key.Delete);
                // Delete on the empty slot leaves the prompt hidden.
                Assert.False(prompt.gameObject.activeSelf);
                Press(Key.DownArrow);
                Assert.Equal("selection\t手动存档 存档002 第一年 2026/01/02 03:04:05", world.Event());
                Press(Key.Delete);
                // On a saved slot, Delete announces the prompt's title with the slot number and
                // then shows the prompt.
                Assert.Equal("selection\t删除手动存档 002", world.Event());
                Assert.True(prompt.gameObject.activeSelf);
            }
        }
    }
}
