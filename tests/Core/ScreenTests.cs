/*
 * Drives game UI components without a real scene: the skill loadout screen, a hold-to-confirm
 * button, the video panel, the scene controller and the status panel's shoulder keys. Each test
 * resets HostLoop and builds its objects through CoreKit with their private fields set. It then
 * wires events and listeners by hand, as a scene would. Input is simulated by calling OnSubmit,
 * OnPointerDown or InputAction.Perform directly. Time passes through HostLoop.Run, so coroutines
 * and Update calls advance a fixed number of frames before the asserts.
 */
using Mortal.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Mortal.Tests.Core
{
    public class ScreenTests
    {
        [Fact]
        public void LoadoutPutsChosenSkillInSlotAndEmptiesItsOldSlot()
        {
            HostLoop.Reset();
            var world = CoreKit.GameWorld();
            var player = CoreKit.Asset<PlayerStatManagerData>(world);
            var skills = CoreKit.Asset<BattleSkillDataCollection>(world);
            foreach (string key in new[] { "Fire", "Ice" })
                skills.List.Add(Set(ScriptableObject.CreateInstance<BattleSkillData>(), "_key", key));
            // Fire starts in slot 1, so choosing it for slot 2 has to move it rather than copy it.
            player.SetPlayerBattleSkill(1, "Fire");

            // The scene: two slots and the skill list, joined by their event assets and listeners.
            var slotEvent = ScriptableObject.CreateInstance<SetSkillButtonEvent>();
            var skillEvent = ScriptableObject.CreateInstance<BattleSkillInfoButtonEvent>();
            var root = new GameObject("loadout").transform;
            // Both slots raise the same slotEvent asset, and the one listener below hands any
            // slot's click to panel.UpdateCurrentSetSkill.
            SetSkillButton Slot(int index) => CoreKit.Component<SetSkillButton>(root, "_index", index, "_skillData", skills,
                "_icon", CoreKit.Component<Image>(root), "_clickEvent", slotEvent);
            var slots = new[] { Slot(1), Slot(2) };
            // The row prefab has no parent. The test later reads container.GetChild(0) as Fire's
            // row, so the rows are expected in the order of the skills list.
            var prefab = CoreKit.Component<BattleSkillInfoButton>(null, "_normal", CoreKit.Child(null), "_selected", CoreKit.Child(null),
                "_hover", CoreKit.Child(null), "_icons", new Image[0], "_dataEvent", skillEvent).gameObject;
            var container = CoreKit.Child(root).transform;
            var panel = CoreKit.Component<BattleSkillPanel>(root, "_data", skills, "_emptyTextObj", CoreKit.Child(root),
                "_skillButtonPrefab", prefab, "_container", container, "_titleText", CoreKit.Component<Text>(root),
                "_descText", CoreKit.Component<Text>(root), "_setSkillButtons", slots);
            // Two event paths join the panel: a slot click goes to UpdateCurrentSetSkill, and a
            // row click goes to SetSkill.
            var slotResponse = new SetSkillButtonUnityEvent();
            slotResponse.AddListener(panel.UpdateCurrentSetSkill);
            CoreKit.Component<SetSkillButtonEventListener>(root, "_itemEvent", slotEvent, "_itemResponse", slotResponse);
            var skillResponse = new BattleSkillInfoButtonUnityEvent();
            skillResponse.AddListener(panel.SetSkill);
            CoreKit.Component<BattleSkillInfoButtonEventListener>(root, "_itemEvent", skillEvent, "_itemResponse", skillResponse);
            foreach (Transform child in root) child.gameObject.SetActive(true);
            Assert.Equal("Fire", slots[0].Data.Key);

            // Choose slot 2, then Fire from the list.
            slots[1].OnSubmit(null);
            container.GetChild(0).GetComponent<BattleSkillInfoButton>().OnSubmit(null);

            Assert.Equal("Fire", player.BattleSkill_2);
            Assert.Equal("", player.BattleSkill_1);
            Assert.Null(slots[0].Data);

            // After the list is rebuilt, emptying slot 2 frees Fire's new row.
            panel.Init();
            slots[1].OnSubmit(null);
            Assert.False((bool)Get(container.GetChild(0).GetComponent<BattleSkillInfoButton>(), "_used"));
        }

        [Fact]
        public void HoldButtonPressedWhileInactiveDoesNotFireLater()
        {
            HostLoop.Reset();
            var actions = ScriptableObject.CreateInstance<InputActionAsset>();
            int fired = 0;
            var onLongClick = new UnityEvent();
            onLongClick.AddListener(() => fired++);
            var hold = CoreKit.Component<LongClickButton>(null, "_playerInput", CoreKit.Component<PlayerInput>(null),
                "_actionReference", InputActionReference.Create(actions.AddActionMap("UI").AddAction("Hold")),
                "_fillImage", CoreKit.Component<Image>(null), "_onLongClick", onLongClick, "_hoverObjects", new GameObject[0]);
            hold.gameObject.SetActive(true);

            // This is the button's own SetActive, not its GameObject's. The button is pressed and
            // released while off and then turned back on, and 180 frames of updates must not
            // finish a hold.
            hold.SetActive(false);
            hold.OnPointerDown(null);
            hold.OnPointerUp(null);
            hold.SetActive(true);
            HostLoop.Run(180);

            Assert.Equal(0, fired);
        }

        [Fact]
        public void VideoWhoseClipFailsToLoadClosesThePanel()
        {
            HostLoop.Reset();
            var canvas = CoreKit.Component<CanvasGroup>(null);
            var panel = CoreKit.Component<CgVideoPanel>(null, "_canvasGroup", canvas, "_videoPlayer", CoreKit.Component<VideoPlayer>(null));
            panel.gameObject.SetActive(true);

            // The clip name matches nothing that loads. Ten frames later the panel must be fully
            // transparent.
            panel.StartCoroutine(panel.Open("missing", 0));
            HostLoop.Run(10);

            Assert.Equal(0, canvas.alpha);
        }

        [Fact]
        public void NextSceneWithNoNameSetKeepsTheCurrentScene()
        {
            HostLoop.Reset();
            CoreKit.GameWorld();
            CoreKit.Component<SceneController>(null).gameObject.SetActive(true);
            HostLoop.Run(10);
            // The controller's first frames load the title scene, which is the starting point
            // here.
            Assert.Equal("Title", SceneController.Instance.CurrentScene);

            // No next scene name has been set, so the call must leave Title as the current scene.
            SceneController.Instance.LoadNextScene();
            HostLoop.Run(10);

            Assert.Equal("Title", SceneController.Instance.CurrentScene);
        }

        [Fact]
        public void StatusShouldersStepThroughTheTabsUntilAnInnerPanelLocksThem()
        {
            HostLoop.Reset();
            var actions = ScriptableObject.CreateInstance<InputActionAsset>();
            InputActionMap map = actions.AddActionMap("UI");
            InputAction left = map.AddAction("Nav_Left_1");
            InputAction right = map.AddAction("Nav_Right_1");
            // The panel looks these actions up by name in the asset. They must be enabled for
            // Perform to reach any handler.
            left.Enable();
            right.Enable();
            var tabs = new[] { CoreKit.Component<Toggle>(null), CoreKit.Component<Toggle>(null) };
            var close = CoreKit.Component<Button>(null);
            close.gameObject.AddComponent<InputButton>();
            var status = CoreKit.Component<PlayerStatusPanel>(null, "_inputActionAsset", actions, "_toggleButtons", tabs,
                "_closeButton", close, "_relationshipData", ScriptableObject.CreateInstance<RelationshipData>());
            status.gameObject.SetActive(true);
            // The right shoulder moves from the first tab to the second.
            right.Perform();
            Assert.True(tabs[1].isOn);

            // With an inner panel open, the left shoulder must be ignored, so the first tab stays
            // off.
            status.OnInnerPanelOpen();
            left.Perform();

            Assert.False(tabs[0].isOn);
        }
    }
}
