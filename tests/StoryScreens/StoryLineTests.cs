/*
 * Checks what the mod speaks for the story's say dialogs, choice menu, floating messages and
 * recall log. SayDialog and Say are shared with the HUD tests, and Option builds one choice button
 * that the menu fills through AddOption. Said lines arrive on the story channel and menu and log
 * reads on the selection channel. Floating messages are checked in order as queued texts.
 */
using Fungus;
using Mortal.Core;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Mortal.Tests.StoryScreens.StoryKit;

namespace Mortal.Tests.StoryScreens
{
    /// <summary>The story's own lines, choices and messages, spoken through the game's dialogs and panels.</summary>
    public class StoryLineTests
    {
        /// <summary>
        /// A character say dialog with name, story and title labels. It is created inactive and
        /// activated after its fields are set.
        /// </summary>
        internal static CharacterSayDialog SayDialog()
        {
            CharacterSayDialog dialog = Add<CharacterSayDialog>(null, "SayDialog", false);
            Set(dialog, "nameTextGO", Label(dialog.transform, "", "Name").gameObject);
            Set(dialog, "storyTextGO", Label(dialog.transform, "", "Story").gameObject);
            Set(dialog, "_titleText", Label(dialog.transform, "", "Title"));
            dialog.gameObject.SetActive(true);
            return dialog;
        }

        internal static void Say(SayDialog dialog, string name, string line)
        {
            dialog.SetCharacterName(name, Color.white);
            // The speaker name is set first, then the line is said through DoSay with every later
            // flag off and no clip or callback.
            dialog.DoSay(line, true, false, false, false, false, null, null);
        }

        [Fact]
        public void DialogueLineIsSpokenOnceAsSpeakerAndLineAndNarrationAsStory()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                CharacterSayDialog dialog = SayDialog();

                // A name containing a comma is spoken only up to the comma, joined to the line by
                // a colon.
                Say(dialog, "白兰,掌门", "你来了。");
                Assert.Equal("story\t白兰：你来了。", world.Event());

                // With an empty name, narration is spoken as the line alone, still on the story
                // channel.
                Say(dialog, "", "远处传来一阵马蹄声。");
                Assert.Equal("story\t远处传来一阵马蹄声。", world.Event());

                CustomSayDialog narrator = Add<CustomSayDialog>(null, "NarratorDialog", false);
                Set(narrator, "storyTextGO", Label(narrator.transform, "", "Story").gameObject);
                TextLineSpacingPanel spacing = Add<TextLineSpacingPanel>(narrator.transform);
                // The narrator dialog gets its line spacing panel before it says anything; both
                // spacing config tables are left empty.
                Set(spacing, "_text", Label(spacing.transform, ""), "_config", new TextLineSpacingConfig[0], "_config_kr", new TextLineSpacingConfig[0]);
                Set(narrator, "_textLineSpacingPanel", spacing);
                narrator.gameObject.SetActive(true);
                // This dialog's DoSay is a coroutine, so it is started on the dialog, and its line
                // arrives on the story channel like the others.
                narrator.StartCoroutine(narrator.DoSay("风声渐起。", true, false, false, false, false, null, null));
                Assert.Equal("story\t风声渐起。", world.Event());
            }
        }

        /// <summary>A choice button of the menu (its Button comes with it): the id AddOption writes, and the story text
        /// the game shows for it.</summary>
        static void Option(Transform menu, string name)
        {
            // Added inactive so the option wakes only after its fields are set. The Id label,
            // added first, is the first child and is hidden, leaving the Shown label as the
            // visible text.
            NormalOptionButton option = Add<NormalOptionButton>(menu, name, false);
            Set(option, "_source", Label(option.transform, "", "Id"));
            option.transform.GetChild(0).gameObject.SetActive(false);
            Set(option, "_text", new[] { Label(option.transform, "", "Shown") });
            // MenuToggleButton holds the option's normal and enabled looks, given as separate
            // child objects.
            MenuToggleButton look = option.gameObject.AddComponent<MenuToggleButton>();
            Set(look, "_normal", Add<RectTransform>(option.transform, "Normal").gameObject);
            Set(look, "_enable", Add<RectTransform>(option.transform, "Enable").gameObject);
            Set(option, "_menuToggleButton", look);
            option.gameObject.SetActive(true);
        }

        [Fact]
        public void ChoiceMenuSpeaksItsPromptThenEachChoiceAndAnUnusableOneIsNotSubmitted()
        {
            using (var world = new ModWorld())
            {
                Scene(world, "Story/C_North", "北上", "Story/C_South", "南下", "Story/C_East", "东行");
                CustomMenuDialog menu = Add<CustomMenuDialog>(null, "MenuDialog", false);
                Set(menu, "_inputActionAsset", Actions("UI/Navigate"));
                Label(menu.transform, "何去何从？", "Prompt");
                for (int i = 0; i < 3; i++) Option(menu.transform, "Option" + i);
                menu.gameObject.SetActive(true);
                // The prompt label is read as soon as the menu activates, before any option
                // exists.
                Assert.Equal("selection\t何去何从？", world.Event());

                // Three ids with registered translations; the second is added as not usable.
                menu.AddOption("C_North", true, null, null);
                menu.AddOption("C_South", false, null, null);
                menu.AddOption("C_East", true, null, null);
                Settle();
                Assert.Equal("selection\t北上", world.Event());

                Press(Key.DownArrow);
                Assert.Equal("selection\t南下，不可用", world.Event());
                // Deleting the event file makes the next read a new event. Enter on the unusable
                // choice re-announces it instead of submitting it, and Down still moves within the
                // open menu.
                System.IO.File.Delete(world.EventPath);
                Press(Key.Enter);
                Assert.Equal("selection\t南下，不可用", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t东行", world.Event());
            }
        }

        [Fact]
        public void GameMessagesAreQueuedInOrderAndAnUnchangedTalentSaysNothing()
        {
            using (var world = new ModWorld())
            {
                // Format strings: 习得{0} for a newly learned talent and {0}提升至{1}级 for a raised
                // one.
                Scene(world, "PlayerTalent/Sword", "剑术", "PlayerTalent/Format/New", "习得{0}", "PlayerTalent/Format/LevelUp", "{0}提升至{1}级");
                FloatingText prefab = Add<FloatingText>(null, "Message", false);
                Set(prefab, "_text", Label(prefab.transform, ""));
                Set(prefab, "_canvasGroup", prefab.gameObject.AddComponent<CanvasGroup>());
                GameMessagePanel panel = Add<GameMessagePanel>(null);
                Set(panel, "_messagePrefab", prefab.gameObject);
                prefab.gameObject.SetActive(true);

                // Only two of these three calls queue a text, and the texts keep call order. The
                // third call passes the same value twice and adds nothing.
                panel.DisplayTalentMessage("PlayerTalent/Sword", 0, 1, false);
                panel.DisplayTalentMessage("PlayerTalent/Sword", 1, 0, false);
                panel.DisplayTalentMessage("PlayerTalent/Sword", 1, 1, false);

                Assert.Equal(new[] { "queued\t习得剑术", "queued\t剑术提升至2级" }, world.QueuedTexts());
            }
        }

        [Fact]
        public void OpenRecallLogStartsAtTheNewestLineAndStepsThroughTheOthersSkippingBlankAndCloseLabels()
        {
            using (var world = new ModWorld())
            {
                Scene(world);
                NarrativeLogMenu menu = Add<NarrativeLogMenu>(null, "NarrativeLog", false);
                CanvasGroup log = Add<CanvasGroup>(menu.transform, "LogGroup");
                // While the log group is transparent, nothing is read, as the first assert checks.
                log.alpha = 0;
                Set(menu, "narrativeLogMenuGroup", log);
                // The blank line and the × label are skipped when reading. The newest line is the
                // last child.
                foreach (string line in new[] { "白兰：你来了。", " ", "风声渐起。", "×", "白兰：走吧。" })
                    Label(log.transform, line);
                menu.gameObject.SetActive(true);
                HostLoop.Step();
                Assert.Equal("", world.Event());

                log.alpha = 1;
                HostLoop.Step();
                Assert.Equal("selection\t白兰：走吧。", world.Event());
                // Up from the newest line skips × and reads the narration. Home and End then jump
                // to the first and the newest lines.
                Press(Key.UpArrow);
                Assert.Equal("selection\t风声渐起。", world.Event());
                Press(Key.Home);
                Assert.Equal("selection\t白兰：你来了。", world.Event());
                Press(Key.End);
                Assert.Equal("selection\t白兰：走吧。", world.Event());
            }
        }
    }
}
