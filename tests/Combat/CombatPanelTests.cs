/*
 * Checks two pieces of combat UI. The first is a stat bar's fill when it is given a value over its
 * maximum. The second is how the action button panel sets each button's interactability when
 * another window opens and closes over it, both while the player is choosing and while a round
 * plays. The second test relies on CombatScene to reach the first choice before it toggles the
 * panel.
 */
using Mortal.Combat;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Combat.CombatWorld;

namespace Mortal.Tests.Combat
{
    public class CombatPanelTests
    {
        [Fact]
        public void AStatBarSetAboveItsMaximumFillsAndFinishes()
        {
            Reset();
            var bar = Build<CombatStatBar>("Health");
            // 150 is over the maximum of 100, and the normal image is expected to stop at a fill
            // of 1 rather than 1.5.
            Run(bar.Setup(150, 100));
            Assert.Equal(1f, ((Image)Get(bar, "_normalImage")).fillAmount);
        }

        [Fact]
        public void ClosingAnotherWindowLeavesUnusableActionsOff()
        {
            // Starting with 0 stamina leaves the player too little for an ultimate at the first
            // choice.
            var scene = new CombatScene(player => player.DefaultStamina = 0);
            var panel = (CombatActionButtonPanel)Get(CombatUIManager.Instance, "_actionPanel");
            CombatActionButton Button(string name) => (CombatActionButton)Get(panel, name);
            var names = new[] { "_talkingButton", "_attackButton", "_weaponButton", "_blockButton", "_ultimateButton" };
            // The panel's navigation list is set to the Button components of the five action
            // buttons, the set that the open and close checks below look at.
            Set(panel, "_navActions", System.Array.ConvertAll(names, n => Button(n).GetComponent<Button>()));
            Assert.True(scene.RunUntil(() => scene.Manager.EnableHotKey && scene.AwaitingChoice));
            Assert.False(Button("_ultimateButton").IsActive);   // 3 stamina buys no ultimate

            // Opening and then closing over the panel must bring each button back as usable or
            // not: the ultimate stays off and talking comes back.
            panel.OnPanelOpen();
            panel.OnPanelClose();
            Assert.False(Button("_ultimateButton").GetComponent<Button>().interactable);
            Assert.True(Button("_talkingButton").GetComponent<Button>().interactable);

            // while the round plays out the panel is hidden, and closing a window there wakes no action
            scene.Choose("_talkingButton");
            // One frame after the choice, the round is under way and the buttons are no longer
            // waiting.
            scene.Step();
            Assert.False(scene.AwaitingChoice);
            panel.OnPanelOpen();
            panel.OnPanelClose();
            Assert.False(Button("_talkingButton").IsActive);
        }
    }
}
