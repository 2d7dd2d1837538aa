/*
 * Covers two end-of-run screens. The ending panel fades in, is read, then opens a page of four
 * legend save slots; the game-over page is read only once its buttons are visible. The ending test
 * writes one legend save under a test-owned persistent data path, builds the library and save
 * systems the panel reads, and wires every field by name. Slot clicks go through one shared
 * IntegerGameEvent to OnConfirmSaveHandler. The death test checks that nothing is announced while
 * the button group is transparent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Mortal.Core;
using Mortal.Tests.Mod;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.StoryScreens.StoryKit;

namespace Mortal.Tests.StoryScreens
{
    /// <summary>The ending page with its legend save slots, and the death page.</summary>
    public class EndingTests
    {
        /// <summary>
        /// A legend slot with the given number. All four slots share one click event, so the
        /// response receives the number of whichever slot was pressed.
        /// </summary>
        static SaveLegendSlotPanel Slot(Transform parent, int number, IntegerGameEvent click)
        {
            SaveLegendSlotPanel slot = Add<SaveLegendSlotPanel>(parent, "Slot" + number, false);
            Set(slot, "_slot", number);
            Set(slot, "_normal", Add<Transform>(slot.transform, "Normal").gameObject);
            Set(slot, "_empty", Add<Transform>(slot.transform, "Empty").gameObject);
            Set(slot, "_slotText", new[] { Label(slot.transform, "") });
            Set(slot, "_button", Add<Button>(slot.transform));
            Set(slot, "_clickEvent", click);
            slot.gameObject.SetActive(true);
            return slot;
        }

        [Fact]
        public void EndingPageIsReadThenLegendSlotsAreReadAndAnEmptySlotAsksToBeSavedInto()
        {
            using (var world = new ModWorld())
            {
                Scene(world, "Library/Title/E01", "归隐田园", "Library/Desc/E01", "从此不问江湖事。");
                // Pointing persistentDataPath at the world root keeps the save file inside the
                // test's folder. The Save directory must exist before File.Create is called.
                Application.persistentDataPath = world.Root;
                Directory.CreateDirectory(Path.Combine(world.Root, "Save"));
                // Legend_001.dat is slot 1's save. Its EndKey E01 matches the ending below, so
                // slot 1 is read as recorded, with that ending's title and the stored time. Slot 2
                // has no file and is read as 无记载.
                using (Stream file = File.Create(Path.Combine(world.Root, "Save", "Legend_001.dat")))
                    new BinaryFormatter().Serialize(file, new LegendSave { EndKey = "E01", TimeTick = new DateTime(2026, 1, 2, 3, 4, 0).Ticks });
                var ending = ScriptableObject.CreateInstance<LibraryItemData>();
                ending.name = "E01";
                var library = ScriptableObject.CreateInstance<LibrarySystem>();
                // All four library collections must exist; only _endgame holds E01, the key that
                // Open is given.
                foreach (string books in new[] { "_dead", "_endgame", "_achievement", "_endCg" })
                    Set(library, books, Set(ScriptableObject.CreateInstance<LibraryItemCollection>(), "_list",
                        new List<LibraryItemData>(books == "_endgame" ? new[] { ending } : new LibraryItemData[0])));
                Set(Set(ScriptableObject.CreateInstance<SaveSystem>(), "_librarySystem", library), "_readStorySystem", ScriptableObject.CreateInstance<ReadStorySystem>());

                EndGamePanel panel = Add<EndGamePanel>(null, "EndGame", false);
                Transform t = panel.transform;
                InputActionAsset actions = Actions("UI/Submit", "UI/Click");
                Set(panel, "_inputActionAsset", actions);
                // Short canvas and wait durations let the opening sequence finish inside the
                // HostLoop run below.
                Set(panel, "_canvasDuration", 0.1f);
                Set(panel, "_waitDuration", 0.1f);
                Set(panel, "_saveLibrary", true);
                Set(panel, "_canvasGroup", panel.gameObject.AddComponent<CanvasGroup>());
                panel.GetComponent<CanvasGroup>().alpha = 0;
                Set(panel, "_titleText", Label(t, "", "Title"));
                Set(panel, "_descText", Label(t, "", "Desc"));
                Set(panel, "_picImage", Add<Image>(t));
                CommonPanel legends = Card(t, "SaveLegend", false);
                Label(legends.transform, "记载你的传奇", "Prompt");
                var click = ScriptableObject.CreateInstance<IntegerGameEvent>();
                Set(panel, "_saveSlots", new[] { Slot(legends.transform, 1, click), Slot(legends.transform, 2, click),
                    Slot(legends.transform, 3, click), Slot(legends.transform, 4, click) });
                InputButton close = Add<InputButton>(legends.transform, "Close");
                Set(close, "_button", Button(close.transform, "关闭"));
                Set(panel, "_saveLegendPanel", legends);
                CommonPanel confirm = Card(t, "ConfirmSave", false);
                Set(panel, "_confirmSavePanel", confirm);
                Set(panel, "_closeSaveLegendButton", close);
                Set(panel, "_detailObj", Add<Transform>(t).gameObject);
                Set(panel, "_detailImage", Add<Image>(t));
                Set(panel, "_detailNameText", Label(t, "", "DetailName"));
                Set(panel, "_detailTimeText", Label(t, "", "DetailTime"));
                var response = new IntegerUnityEvent();
                // A slot click raises the shared event, and this listener hands the slot number to
                // OnConfirmSaveHandler. For the empty slot 2, that shows the confirm card, as the
                // last assert checks.
                response.AddListener(panel.OnConfirmSaveHandler);
                Listen<IntegerGameEventListener>(click, response, "_event", "_response");
                panel.gameObject.SetActive(true);
                // The Enter binding is added and UI/Submit enabled after activation, so the Press
                // calls reach the submit action.
                actions.FindAction("UI/Submit").AddBinding("<Keyboard>/enter");
                actions.FindAction("UI/Submit").Enable();

                panel.StartCoroutine(panel.Open("E01"));
                HostLoop.Run(8, 1f);
                Settle();
                Assert.Equal("selection\t结局，归隐田园，从此不问江湖事。", world.Event());

                // Enter moves from the ending read to the legend page. That page is read as its
                // prompt, the position 1 / 4, then slot 1's record.
                Press(Key.Enter);
                Settle();
                Assert.Equal("selection\t记载你的传奇，1 / 4，第 1 格，已记载，归隐田园，2026/01/02 03:04", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t第 2 格，无记载", world.Event());
                Press(Key.Enter);
                Assert.True(confirm.gameObject.activeSelf);
            }
        }

        [Fact]
        public void DeathPageIsReadOnceItsButtonsHaveFadedInWithoutItsBlankLine()
        {
            using (var world = new ModWorld())
            {
                // No translations are registered, so the page's labels are spoken as written.
                Scene(world);
                GameOverController page = Add<GameOverController>(null, "GameOver", false);
                Transform t = page.transform;
                CanvasGroup buttons = Add<CanvasGroup>(t, "Buttons");
                // The button group starts transparent, and the first Settle produces no event. The
                // page is read only after alpha becomes 1.
                buttons.alpha = 0;
                Set(page, "_titleButtonCanvas", buttons);
                Set(page, "_titleText", Label(t, "命丧黄泉"));
                Transform lines = Add<RectTransform>(t, "Lines");
                Label(lines, "你被山贼所杀。");
                // A whitespace-only line, which the spoken text leaves out between the two real
                // lines.
                Label(lines, "  ");
                Label(lines, "享年二十。");
                Set(page, "_descContainer", lines);
                Set(page, "_reloadButton", Button(buttons.transform, "读取存档"));
                Set(page, "_titleButton", Button(buttons.transform, "回到标题"));
                page.gameObject.SetActive(true);

                Settle();
                Assert.Equal("", world.Event());

                buttons.alpha = 1;
                Settle();
                Assert.Equal("selection\t死亡结局，命丧黄泉，你被山贼所杀。，享年二十。，读取存档，回到标题", world.Event());
            }
        }
    }
}
