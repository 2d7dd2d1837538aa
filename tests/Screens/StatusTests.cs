/*
 * Builds a status panel with five section tabs, each switching its own page. It then checks what
 * the accessibility hub writes to the event file as keys are pressed. Tab labels, pages, the close
 * button and the scroll frame are all set on the panel before it is activated. The fifth tab
 * carries a MenuToggleButton, and the relationship data has an empty list. PageDown steps through
 * the sections and must stop before that fifth tab. DownArrow moves into the page on show and
 * reads its text.
 */
using System.Collections.Generic;
using Mortal.Core;
using Mortal.Tests.Mod;
using OBB.Framework.ScriptableEvent;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Screens.ScreenKit;

namespace Mortal.Tests.Screens
{
    public class StatusTests
    {
        [Fact]
        public void StatusScreenReadsSectionsSkipsTheLockedSocialTabAndReadsTheShownPage()
        {
            using (var world = new ModWorld())
            {
                world.PassGate();
                Ticker();
                Events();
                var keys = ScriptableObject.CreateInstance<InputActionAsset>();
                InputActionMap map = keys.AddActionMap("UI");
                map.AddAction("Nav_Left_1");
                map.AddAction("Nav_Right_1");
                // Made without a parent, the panel stays inactive until every field it reads is
                // set below.
                var status = Make<PlayerStatusPanel>(null);
                Set(status.GetComponent<CommonPanel>(), "_openEvent", new GameEvent[0], "_closeEvent", new GameEvent[0], "_hideWhenStart", false);
                var group = Make<ToggleGroup>(status.transform);
                string[] sections = { "门派", "属性", "行囊", "传奇", "人际" };
                var tabs = new Toggle[sections.Length];
                var pages = new CommonPanel[sections.Length];
                for (int i = 0; i < sections.Length; i++)
                {
                    tabs[i] = Make<Toggle>(status.transform);
                    Make<Text>(tabs[i].transform).text = sections[i];
                    tabs[i].group = group;
                    CommonPanel page = pages[i] = Panel(status.transform);
                    // The tabs share one ToggleGroup, so turning one on turns the others off, and
                    // each page shows only while its tab is on.
                    tabs[i].onValueChanged.AddListener(on => page.Show(on));
                }
                Make<Text>(pages[3].transform).text = "江湖名号：无名小卒";
                var social = Set(tabs[4].gameObject.AddComponent<MenuToggleButton>(), "_normal", new GameObject(), "_enable", new GameObject());
                Set(status, "_inputActionAsset", keys, "_closeButton", Button(status.transform, "X"), "_defaultStatusButton", tabs[0],
                    "_toggleButtons", tabs, "_panels", pages, "_commonPanel", status.GetComponent<CommonPanel>(),
                    "_scrollWindow", Make<ScrollWindowBackground>(status.transform), "_socialButton", social,
                    "_relationshipData", Set(ScriptableObject.CreateInstance<RelationshipData>(), "_list", new List<RelationshipStat>()));
                status.gameObject.SetActive(true);
                // One frame runs the new objects' startup and the scene controller's tick before
                // any key is pressed.
                HostLoop.Step();

                // With the first tab selected, opening the panel must announce its label as a
                // selection record.
                EventSystem.current.SetSelectedGameObject(tabs[0].gameObject);
                status.OnPanelOpen();
                Assert.Equal("selection\t门派", world.Event());
                // Three presses move from the first section to the fourth.
                Press(Key.PageDown);
                Press(Key.PageDown);
                Press(Key.PageDown);
                Assert.Equal("selection\t传奇", world.Event());
                // A fourth press must leave the announcement unchanged and the fifth tab off.
                Press(Key.PageDown);
                Assert.Equal("selection\t传奇", world.Event());
                Assert.False(tabs[4].isOn);
                // DownArrow moves into the fourth section's page and reads its single text line.
                Press(Key.DownArrow);
                Assert.Equal("selection\t江湖名号：无名小卒", world.Event());
            }
        }
    }
}
