/*
 * Checks the in-game system menu and the save confirm it opens, both by keyboard. Menu builds a
 * MenuPanel with continue, save and load buttons and reparents the given save and load panels
 * under it. It routes the CommonPanel's open response to OnPanelOpen and runs one frame. Both
 * tests show the menu and press Escape before any other key. The first test checks a locked save
 * entry and hands off to the load panel. The second puts a ConfirmSavePanel on the save panel and
 * checks where selection starts and how it moves.
 */
using Mortal.Core;
using Mortal.Tests.Mod;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Screens.ScreenKit;

namespace Mortal.Tests.Screens
{
    /// <summary>The in-game system menu (MenuPanel) and the save confirm it opens (ConfirmSavePanel).</summary>
    public class PauseMenuTests
    {
        /// <summary>The menu with continue, save and load, its three inner panels, shown and its first frame run.</summary>
        internal static MenuPanel Menu(CommonPanel savePanel, CommonPanel loadPanel)
        {
            Ticker();
            Events();
            var menu = Make<MenuPanel>(null);
            Button resume = MenuButton(menu.transform, "继续游戏"), save = MenuButton(menu.transform, "存档"), load = MenuButton(menu.transform, "读取游戏");
            foreach (CommonPanel inner in new[] { savePanel, loadPanel })
            {
                // Each inner panel keeps its local layout under the menu and is activated before
                // the menu's first frame.
                inner.transform.SetParent(menu.transform, false);
                inner.gameObject.SetActive(true);
            }
            Set(menu, "_defaultSelected", resume, "_continueButton", resume, "_saveButton", save, "_loadButton", load,
                "_saveMenuToggleButton", save.GetComponent<MenuToggleButton>(), "_savePanel", savePanel,
                "_loadPanel", loadPanel, "_systemSettingsPanel", Panel(menu.transform));
            // The menu's OnPanelOpen runs only through this open response, so it fires whenever
            // the CommonPanel is shown.
            var opened = new UnityEvent();
            opened.AddListener(menu.OnPanelOpen);
            Set(menu.GetComponent<CommonPanel>(), "_openEvent", new GameEvent[0], "_closeEvent", new GameEvent[0], "_openResponse", opened);
            menu.gameObject.SetActive(true);
            HostLoop.Step();
            return menu;
        }

        [Fact]
        public void EscapeReadsTheMenuArrowsMoveAndSpaceOpensOnlyAnUnlockedEntry()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                CommonPanel savePanel = Panel(null), loadPanel = Panel(null);
                MenuPanel menu = Menu(savePanel, loadPanel);

                // The save entry is locked before the menu is shown, so it reads with a locked
                // suffix and Space does not open it.
                menu.ToggleSaveButton(false);
                menu.GetComponent<CommonPanel>().Show(true);
                Press(Key.Escape);
                Assert.Equal("selection\t继续游戏", world.Event());
                Press(Key.DownArrow);
                Assert.Equal("selection\t存档（已锁定）", world.Event());
                Press(Key.Space);
                // Space on the locked entry leaves the save panel inactive.
                Assert.False(savePanel.gameObject.activeSelf);
                Press(Key.DownArrow);
                Assert.Equal("selection\t读取游戏", world.Event());
                Press(Key.Space);
                // Space on the load entry opens the load panel.
                Assert.True(loadPanel.gameObject.activeSelf);
                Press(Key.UpArrow); // the inner panel now has the keys, not the menu under it
                Assert.Equal("selection\t读取游戏", world.Event());
            }
        }

        [Fact]
        public void SaveConfirmReadsPromptWithCancelFirstAndSkipsAHiddenButton()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                CommonPanel savePanel = Panel(null);
                // The confirm lives on the save panel's object, and its OnPanelOpen is wired as
                // that panel's open response.
                var confirm = savePanel.gameObject.AddComponent<ConfirmSavePanel>();
                Make<Text>(savePanel.transform).text = "是否覆盖存档？";
                // Places each choice in one row at y -100, left to right by x.
                Button Choice(string label, float x)
                {
                    Button button = Button(savePanel.transform, label);
                    button.transform.localPosition = new Vector3(x, -100f, 0f);
                    return button;
                }
                Button yes = Choice("确定", -100f), no = Choice("取消", 100f);
                // The third choice is inactive, so Right from 取消 has nowhere to go and stays put.
                Choice("删除", 300f).gameObject.SetActive(false);
                // The default selectable is 取消, so the prompt opens on cancel even though 确定 comes
                // first in the row.
                Set(confirm, "_defaultSelectable", no);
                var opened = new UnityEvent();
                opened.AddListener(confirm.OnPanelOpen);
                Set(savePanel, "_openResponse", opened);
                MenuPanel menu = Menu(savePanel, Panel(null));
                Set(menu, "_confirmSaveButton", yes, "_cancelSaveButton", no);

                menu.GetComponent<CommonPanel>().Show(true);
                // Escape, then Down to the save entry and Space to open it; one frame lets the
                // open response run.
                Press(Key.Escape);
                Press(Key.DownArrow);
                Press(Key.Space);
                HostLoop.Step();
                // The first announcement reads the prompt text together with the default button.
                Assert.Equal("selection\t是否覆盖存档？，取消", world.Event());
                Press(Key.RightArrow);
                Assert.Equal("selection\t取消", world.Event());
                Press(Key.LeftArrow);
                Assert.Equal("selection\t确定", world.Event());
            }
        }
    }
}
