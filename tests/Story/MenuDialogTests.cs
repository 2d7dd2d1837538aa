/*
 * Checks how the story's dice menu and position menu are read and chosen by keyboard. Dialog
 * builds an inactive root with option buttons and threshold labels, and adds the menu dialog. A
 * CustomMenuDialog also gets an input asset with a UI/Navigate action. The dice test reads the
 * title, the dice, the options sorted by threshold and the roll, then continues into the chosen
 * Lua callback. The position test checks that an unusable option reads as unusable and that Enter
 * on it chooses nothing.
 */
using System.Text.RegularExpressions;
using Fungus;
using Mortal.Core;
using Mortal.Story;
using MoonSharp.Interpreter;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Story.StoryScene;

namespace Mortal.Tests.Story
{
    /// <summary>The story's dice and position menus read and worked through the mod's choice navigators.</summary>
    public class MenuDialogTests
    {
        /// <summary>A Lua callback that records the chosen option in the global "chosen".</summary>
        static Closure Choose(Script lua, string option)
            => lua.DoString("return function() chosen = '" + option + "' end").Function;

        /// <summary>
        /// The root stays inactive while it is built, so the dialog's Awake waits until the test
        /// has set its fields and activated it.
        /// </summary>
        static T Dialog<T>(string name, int options) where T : MenuDialog
        {
            var root = new GameObject(name, typeof(RectTransform));
            root.SetActive(false);
            for (int i = 0; i < options; i++)
            {
                // Options are stacked 50 units apart downward, and each has a Threshold label at
                // the same height.
                var option = Button("Option" + i, root.transform, "", 100f - 50f * i);
                Label("Threshold", option.transform, "", 100f - 50f * i);
            }
            var dialog = root.AddComponent<T>();
            if (dialog is CustomMenuDialog)
            {
                var input = ScriptableObject.CreateInstance<InputActionAsset>();
                input.AddActionMap("UI").AddAction("Navigate");
                Set(dialog, "_inputActionAsset", input);
            }
            return dialog;
        }

        [Fact]
        public void DiceChoicesWithThresholdsTheRollAndItsOutcomeAreSpoken()
        {
            using (var scene = new StoryScene())
            {
                scene.Stats.Set(GameStatType.命運, 1);
                var dice = Dialog<DiceMenuDialog>("DiceMenuDialog", 2);
                var root = dice.transform;
                // One DiceStatItem with _dice 2 is read aloud as 骰子 2D6 + 0.
                var stat = Set(new DiceStatItem(), "_dice", 2);
                Set(dice, "_dice", stat);
                Label("Title", root, "比武定勝負", 200f);
                Set(dice, "_diceText", Label("DiceInfo", root, "", 150f));
                var result = Label("Result", root, "", 150f);
                result.fontSize = 40;
                Set(dice, "_resultText", result);
                Set(dice, "_startButton", Button("Start", root, "開始", -50f));
                Set(dice, "_continueButton", Button("Continue", root, "繼續", -50f));
                Set(dice, "_restartButton", Button("Restart", root, "逆天", -100f));
                root.gameObject.SetActive(true);
                var lua = new Script();
                // The options are added high threshold first but are read lowest first: 【>=2】 and
                // then 【>=10】.
                dice.AddOption("得手", 10, null, Choose(lua, "win"));
                dice.AddOption("失手", 2, null, Choose(lua, "lose"));
                HostLoop.Step();
                Assert.Equal("比武定勝負", scene.Spoken());
                // The dialog reads empty for a moment and comes back as it was: the keys still act on every frame.
                Text[] texts = root.GetComponentsInChildren<Text>(true);
                string[] shown = System.Array.ConvertAll(texts, text => text.text);
                foreach (Text text in texts) text.text = "";
                Settle();
                for (int i = 0; i < texts.Length; i++) texts[i].text = shown[i];
                Settle();

                Press(Key.DownArrow);
                Assert.Equal("骰子 2D6 + 0", scene.Spoken());
                Press(Key.DownArrow);
                Assert.Equal("【>=2】 失手", scene.Spoken());
                Press(Key.DownArrow);
                Assert.Equal("【>=10】 得手", scene.Spoken());
                Press(Key.DownArrow);
                Assert.Equal("開始", scene.Spoken());
                // Enter on 開始 rolls; after Settle the result text holds the roll as an integer,
                // which is read after 骰子结果：.
                Press(Key.Enter);

                Settle();
                int roll = int.Parse(result.text);
                Assert.Equal("骰子结果：" + roll, scene.Spoken());
                Press(Key.DownArrow);
                Assert.Equal("繼續", scene.Spoken());
                Press(Key.Enter);
                // A roll of 10 or more chooses 得手 and its callback sets chosen to win; any lower
                // roll gives lose.
                Assert.Equal(roll >= 10 ? "win" : "lose", lua.Globals.Get("chosen").String);
                // Continuing closes the dialog.
                Assert.False(dice.gameObject.activeSelf);
            }
        }

        [Fact]
        public void PositionChoicesAreSpokenAndEnterChoosesOnlyAUsableOne()
        {
            using (var scene = new StoryScene())
            {
                // Submit is bound to Enter through the event system's UI input module, so Enter
                // submits the selected option.
                var submit = ScriptableObject.CreateInstance<InputActionAsset>().AddActionMap("UI").AddAction("Submit", "<Keyboard>/enter");
                EventSystem.current.gameObject.AddComponent<InputSystemUIInputModule>().submit = InputActionReference.Create(submit);
                var menu = Dialog<PositionMenuDialog>("PositionMenuDialog", 3);
                menu.gameObject.SetActive(true);
                var lua = new Script();
                menu.AddOption("前往後山", true, null, Choose(lua, "mountain"));
                // The second option is added as unusable and reads with the suffix 不可用.
                menu.AddOption("前往大門", false, null, Choose(lua, "gate"));
                menu.AddOption("前往山下", true, null, Choose(lua, "village"));
                Settle();
                Assert.Equal("前往後山", scene.Spoken());

                Press(Key.DownArrow);
                Assert.Equal("前往大門，不可用", scene.Spoken());
                Press(Key.Enter);
                // Enter on the unusable option leaves nothing selected and runs no callback.
                Assert.Null(EventSystem.current.currentSelectedGameObject);
                Assert.True(lua.Globals.Get("chosen").IsNil());
                Press(Key.DownArrow);
                Assert.Equal("前往山下", scene.Spoken());
                // Down on the last option stays there, and Enter then chooses village.
                Press(Key.DownArrow);
                Assert.Equal("前往山下", scene.Spoken());
                Press(Key.Enter);
                Assert.Equal("village", lua.Globals.Get("chosen").String);
            }
        }
    }
}
