/*
 * Drives the library screen by keyboard and checks each announcement that the world reports as a
 * selection event. Library builds a LibraryPanel, sets its private fields by name, puts a
 * LegendStoryPanel and a hidden legend detail under it, and runs one host frame. Each test first
 * creates the LibrarySystem that its case needs and then calls Library. The first test adds a
 * ButtonNavigationInputAction over four stacked tabs, one of them disabled. The second writes a
 * binary legend save under the world root, localizes its keys, and walks from the slot to export
 * and into the story lines.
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
using static Mortal.Tests.Screens.ScreenKit;

namespace Mortal.Tests.Screens
{
    /// <summary>The library (讲经堂) screen: its tabs, and its legend detail with story and export.</summary>
    public class LibraryTests
    {
        /// <summary>The library panel with its tabs, its legend detail (read, export and an unusable share button; hidden),
        /// export and story layers, shown and its first frame run.</summary>
        static LibraryPanel Library()
        {
            Ticker();
            Events();
            // This Text is the story panel's _textPrefab, so it is made active here and every line
            // copied from it starts active.
            var line = Make<Text>(null);
            line.gameObject.SetActive(true);
            var story = Make<LegendStoryPanel>(null);
            // A _canvasDuration of 0.01 lets the story layer's fade finish within the couple of
            // frames the legend test runs.
            Set(story, "_canvasGroup", story.gameObject.AddComponent<CanvasGroup>(), "_content", Make<Transform>(story.transform),
                "_textPrefab", line.gameObject, "_closeButton", Make<InputButton>(story.transform), "_scrollRect", Make<ScrollRect>(story.transform),
                "_canvasDuration", 0.01f, "_maxTextCount", 5000);
            // The CommonPanel gets empty open and close event lists, and it is not hidden at
            // start, so the library is visible as soon as it is activated.
            var library = Make<LibraryPanel>(null);
            CommonPanel shown = Set(library.gameObject.AddComponent<CommonPanel>(), "_openEvent", new GameEvent[0],
                "_closeEvent", new GameEvent[0], "_hideWhenStart", false);
            story.transform.SetParent(library.transform, false);
            story.gameObject.SetActive(true); // its Awake hides it, as the scene's story layer starts
            // The legend detail holds read, export and share buttons in that order; share is left
            // unusable.
            Transform detail = Make<Transform>(library.transform);
            Button(detail, "阅读").onClick.AddListener(library.OpenLegendStoryPanel);
            Button(detail, "导出").onClick.AddListener(library.PrintLegendStory);
            Button(detail, "分享").interactable = false;
            // The detail starts inactive, and the legend test expects it to be announced only
            // after OnLegendSlotClickHandler.
            detail.gameObject.SetActive(false);
            // This one object is set as both _fatePanel and _exportPanel, and it is the parent of
            // _exportText.
            GameObject export = Make<Transform>(library.transform).gameObject;
            // _interactableButtons is empty here; the navigation test replaces it with its own
            // tabs.
            Set(library, "_closeButton", Button(library.transform, "X"), "_inputCloseButton", Make<InputButton>(library.transform),
                "_interactableButtons", new Button[0], "_fatePanel", export, "_backupPanel", Make<Transform>(library.transform).gameObject,
                "_exportPanel", export, "_exportText", Make<Text>(export.transform), "_legendDetailObj", detail.gameObject,
                "_legendDetaillName", Make<Text>(detail), "_legendDetailTime", Make<Text>(detail), "_legendDetailPicture", Make<Image>(detail),
                "_legendStoryPanel", story, "_commonPanel", shown);
            // Each of the four tab fields gets its own fresh Panel under the library.
            foreach (string tab in new[] { "_endPanel", "_deadPanel", "_achievementPanel", "_legendPanel" }) Set(library, tab, Panel(library.transform));
            library.gameObject.SetActive(true);
            // One frame runs the components' first-frame setup before any test calls into the
            // panel.
            HostLoop.Step();
            return library;
        }

        /// <summary>
        /// Wraps the given items in a LibraryItemCollection's _list; with no arguments the list is
        /// empty.
        /// </summary>
        static LibraryItemCollection Items(params LibraryItemData[] items) =>
            Set(ScriptableObject.CreateInstance<LibraryItemCollection>(), "_list", new List<LibraryItemData>(items));

        [Fact]
        public void OpeningTheLibraryAttachesTheNavigatorWhichMovesOverUsableTabs()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                // Every collection is empty, because this test only covers moving between tabs.
                Set(ScriptableObject.CreateInstance<LibrarySystem>(), "_dead", Items(), "_endgame", Items(), "_achievement", Items());
                LibraryPanel library = Library();
                string[] labels = { "汗青书", "生死簿", "风云史", "活侠传" };
                Button[] tabs = new Button[labels.Length];
                for (int i = 0; i < tabs.Length; i++)
                {
                    tabs[i] = Button(library.transform, labels[i]);
                    // The tabs are stacked 50 units apart downward in index order, so Down moves
                    // from tab i toward tab i+1.
                    tabs[i].transform.localPosition = new Vector3(-300f, 100f - 50f * i, 0f);
                }
                // The third tab is unusable, so the assertions expect Down from 生死簿 to jump
                // straight to 活侠传.
                tabs[2].interactable = false;
                var row = Make<ButtonNavigationInputAction>(null, "_previousAction", InputActionReference.Create(new InputAction("previous")),
                    "_nextAction", InputActionReference.Create(new InputAction("next")), "_buttons", tabs);
                row.transform.SetParent(library.transform, false);
                row.gameObject.SetActive(true);
                // Each call makes a separate award with _max 10 and an empty item list, one for
                // the end tab and one for the dead tab.
                LibraryAwardData Award() => Set(ScriptableObject.CreateInstance<LibraryAwardData>(), "_max", 10, "_data", Items());
                Set(library, "_navigateButton", row, "_defaultSelected", tabs[0], "_interactableButtons", tabs,
                    "_deadPanelTransform", Make<Transform>(library.transform), "_endGamePanelTransform", Make<Transform>(library.transform),
                    "_achievementGamePanelTransform", Make<Transform>(library.transform), "_endProcessText", Make<Text>(library.transform),
                    "_deadProcessText", Make<Text>(library.transform), "_endProcessBar", Make<Image>(library.transform),
                    "_deadProcessBar", Make<Image>(library.transform), "_endAwardData", Award(), "_deadAwardData", Award());

                // Opening attaches the navigator, which starts on _defaultSelected (tabs[0]), so
                // the first Down reaches tabs[1].
                library.OnPanelOpen();
                Press(Key.DownArrow);
                Assert.Equal("selection\t生死簿", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t活侠传", world.Event());
                Press(Key.UpArrow);
                Assert.Equal("selection\t生死簿", world.Event());
            }
        }

        [Fact]
        public void LegendDetailReadsItsEntryThenItsUsableActionsExportResultAndStoryLines()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                // Save and export paths resolve under persistentDataPath, which is pointed at the
                // world root; the Save folder has to exist before the file is created.
                Application.persistentDataPath = world.Root;
                Directory.CreateDirectory(Path.Combine(world.Root, "Save"));
                var legend = new LegendSave { EndKey = "End01", TimeTick = new DateTime(2026, 1, 2, 3, 4, 0).Ticks };
                legend.Story.Add(new StorySave { Key = "k1" });
                legend.Story.Add(new StorySave { Key = "k2" });
                // The file is numbered 001 so that it is the entry OnLegendSlotClickHandler(1)
                // opens.
                using (Stream file = File.Create(Path.Combine(world.Root, "Save", "Legend_001.dat")))
                    new BinaryFormatter().Serialize(file, legend);
                // Localize takes key and text pairs: the end title, one text for each story key,
                // and the export message.
                Localize("Library/Title/End01", "侠客行", "LegendInfo/k1", "初入江湖", "LegendInfo/k2", "名满天下", "System/ExportSuccess", "已导出");
                ScriptableObject.CreateInstance<SaveSystem>();
                // The item is named after the save's EndKey, so the endgame collection contains
                // the ending this legend reached.
                var ending = ScriptableObject.CreateInstance<LibraryItemData>();
                ending.name = "End01";
                Set(ScriptableObject.CreateInstance<LibrarySystem>(), "_endgame", Items(ending));

                LibraryPanel library = Library();

                library.OpenLegendPanel();
                library.OnLegendSlotClickHandler(1);
                Settle();
                // The announcement joins the tab label, the localized end title and the save time,
                // separated by full-width commas.
                Assert.Equal("selection\t活侠传，侠客行，2026/01/02 03:04", world.Event());
                Press(Key.RightArrow);
                Assert.Equal("selection\t阅读", world.Event());
                Press(Key.RightArrow);
                Press(Key.RightArrow);
                Assert.Equal("selection\t导出", world.Event());
                // Space clicks export; after one frame the localized success text is announced and
                // exactly one file exists in the Legend folder.
                Press(Key.Space);
                HostLoop.Step();
                Assert.Equal("selection\t已导出", world.Event());
                Assert.Single(Directory.GetFiles(Path.Combine(world.Root, "Legend")));
                Press(Key.Space);
                Press(Key.LeftArrow);
                // From the export button, Left returns to 阅读 and Space opens the story layer; two
                // frames let it fade in.
                Press(Key.Space);
                HostLoop.Run(2);
                // Story lines are read as the localized text of each StorySave key, in the order
                // they were added.
                Assert.Equal("selection\t初入江湖", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t名满天下", world.Event());
            }
        }
    }
}
