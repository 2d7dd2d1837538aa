/*
 * Checks where keyboard selection starts in confirm popups and what Space does. The first test
 * puts a SaveGamePanel's confirm panel in front with three buttons in a row, the last one
 * unusable, and records which buttons are clicked. The second shows one popup and then a second
 * one to check that a new popup starts on its own 否. Both tests rely on the navigator picking 否
 * with no default selection set.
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
    public class PopupTests
    {
        [Fact]
        public void SaveConfirmPopupStartsOnNoAndSpaceClicksOnlyAUsableButton()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                Ticker();
                Events();
                var screen = Make<SaveGamePanel>(null);
                CommonPanel confirm = Panel(screen.transform);
                Set(screen, "_confirmPanel", Set(confirm, "_hideWhenStart", false));
                Make<Text>(confirm.transform).text = "覆盖此存档？";
                // Holds the label of each button whose onClick actually runs.
                var clicked = new System.Collections.Generic.List<string>();
                Button Choice(string label, float x)
                {
                    Button button = Button(confirm.transform, label);
                    button.transform.localPosition = new Vector3(x, -100f, 0f);
                    button.onClick.AddListener(() => clicked.Add(label));
                    return button;
                }
                Choice("是", -100f);
                Choice("否", 100f);
                // The 删除 button stays active but unusable, so arrows can reach it and Space must
                // not click it.
                Choice("删除", 300f).interactable = false;
                screen.gameObject.SetActive(true);

                confirm.Show(true);
                Settle();
                // With no default set, the popup reads its prompt and starts on 否.
                Assert.Equal("selection\t覆盖此存档？，否", world.Event());
                Press(Key.RightArrow);
                Assert.Equal("selection\t删除", world.Event());
                Press(Key.Space);
                Assert.Empty(clicked);
                Press(Key.LeftArrow);
                // Two Lefts go 删除 to 否 to 是.
                Press(Key.LeftArrow);
                Assert.Equal("selection\t是", world.Event());
                Press(Key.Space);
                // Only 是 was clicked; Space on the unusable 删除 added nothing.
                Assert.Equal(new[] { "是" }, clicked);
            }
        }

        [Fact]
        public void APopupThatTakesOverFromAnotherStartsOnItsOwnNo()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                Ticker();
                Events();
                // Each popup is built the same way: a prompt text, 是 on the left and 否 on the
                // right, and not hidden at start.
                CommonPanel Popup(string prompt)
                {
                    CommonPanel popup = Set(Panel(null), "_hideWhenStart", false);
                    Make<Text>(popup.transform).text = prompt;
                    Button(popup.transform, "是").transform.localPosition = new Vector3(-100f, -100f, 0f);
                    Button(popup.transform, "否").transform.localPosition = new Vector3(100f, -100f, 0f);
                    return popup;
                }
                CommonPanel leave = Popup("返回标题？"), overwrite = Popup("覆盖此存档？");

                leave.Show(true);
                Settle();
                Assert.Equal("selection\t返回标题？，否", world.Event());
                Press(Key.LeftArrow);
                Assert.Equal("selection\t是", world.Event());
                // The first popup is hidden before the second is shown, and its earlier move to 是
                // must not carry over.
                leave.Show(false);
                overwrite.Show(true);
                Settle();
                Assert.Equal("selection\t覆盖此存档？，否", world.Event());
            }
        }
    }
}
