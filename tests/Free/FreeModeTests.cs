/*
 * Drives the game's free-mode map through FreeManager and checks both the game's own behaviour and
 * what the accessibility hub speaks for it. OpenMap builds the map with a single place, the
 * training yard, and runs the host loop until start-up has finished. The tests then act on that
 * place by hotkey, pointer click or a direct OnPositionClick call, and assert on the manager's
 * processing flag, the player's action count and story script, and the spoken text. Every test
 * first sets the player's action count, because OpenMap reads it when the map opens.
 */
using System.Threading;
using Fungus;
using Lean.Localization;
using Mortal.Core;
using Mortal.Free;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.Free.FreeScene;

namespace Mortal.Tests.Free
{
    public class FreeModeTests
    {
        /// <summary>The free-mode map with one place, the training yard (its default place), costing one action.</summary>
        static FreeManager OpenMap(FreeScene scene, out PositionController yard)
        {
            var free = scene.Build<FreeManager>("FreeManager");
            var input = ScriptableObject.CreateInstance<InputActionAsset>();
            // Each entry pairs a map name with a comma-separated action list. For example,
            // "Player" yields Menu, Status, Save and ToggleSelected.
            foreach (var (map, actions) in new[] { ("Player", "Menu,Status,Save,ToggleSelected"), ("UI", "Click,Submit") })
            {
                var actionMap = input.AddActionMap(map);
                foreach (var action in actions.Split(',')) actionMap.AddAction(action).Enable();
            }
            Set(free, "_inputActionAsset", input);
            Set(free, "_navigateInputAction", InputActionReference.Create(new InputAction("Navigate")));
            ((Component)Get(free, "_transitionPanel")).gameObject.AddComponent<Image>();
            foreach (var button in new[] { "_saveConfirmButton", "_saveCancelButton" })
                ((Component)Get(free, button)).gameObject.AddComponent<Button>();
            foreach (var panel in new[] { "_workingProgress", "_timeProgress" })
                ((Component)Get(free, panel)).gameObject.AddComponent<CanvasGroup>();
            // The floating-text object is activated before it is stored as the prefab, so copies
            // made from it start active.
            var floating = scene.Build<FloatingText>("FloatingText");
            floating.gameObject.SetActive(true);
            Set(free, "_floatMessagePrefab", floating.gameObject);
            var say = (PlayerSayFlowchartController)Get(free, "_playerSayFlowchart");
            var sayDialog = (SayDialog)Get(say, "_sayDialog");
            Set(sayDialog, "storyTextGO", new GameObject("Story", typeof(Text)));
            yard = (PositionController)Get(free, "_defaultSelectPosition");
            // Fixing the yard's position type is what makes it be spoken as 校場 in the
            // announcements below.
            Set(yard, "_position", PositionType.校場);
            Set(yard, "_colliders", new[] { new GameObject("YardCollider").AddComponent<PositionCollider>() });
            // The free-position asset's default script is the value that a click on the yard later
            // writes into the player's CurrentStoryScript.
            Set(scene.Asset<FreePositionData>(), "_defaultScript", "yard_training");
            LeanLocalization.AddTranslation("zh", "PlayerInfo/Title/0", "無名小卒");
            // Activation comes last so the manager starts with every field above already set. The
            // 120 steps let its start-up run to completion.
            free.gameObject.SetActive(true);
            HostLoop.Run(120);
            return free;
        }

        [Fact]
        public void FreeModeStartsReadyForInputAndItsSelectKeyPicksTheDefaultPlace()
        {
            using (var scene = new FreeScene())
            {
                scene.Player.Stats.Set(GameStatType.行動次數, 1);
                var free = OpenMap(scene, out var yard);

                // Straight after opening, the map is idle, hotkeys are on, the title comes from
                // the localised entry, and the start transition panel has faded to alpha 0.
                Assert.False(free.IsProcessing);
                Assert.True(free.EnableHotKey);
                Assert.Equal("無名小卒", ((Text)Get(free, "_titleText")).text);
                Assert.True(((GameObject)Get(free, "_dayEnv")).activeSelf);
                Assert.Equal(0f, ((CanvasGroup)Get(free, "_startTransitionPanel")).alpha);

                ((InputActionAsset)Get(free, "_inputActionAsset")).FindAction("Player/ToggleSelected").Perform();
                // The announcement joins the place name with its action cost, 1 in this case.
                Assert.Same(yard.gameObject, EventSystem.current.currentSelectedGameObject);
                Assert.Equal("校場，行動 1", scene.Spoken());
            }
        }

        [Fact]
        public void ClickingAPlaceSpendsAnActionOnItsActivity()
        {
            using (var scene = new FreeScene())
            {
                scene.Player.Stats.Set(GameStatType.行動次數, 1);
                var free = OpenMap(scene, out var yard);

                var collider = ((PositionCollider[])Get(yard, "_colliders"))[0].gameObject;
                // A pointer click sent to the yard's collider stands in for the player clicking
                // the place.
                ExecuteEvents.Execute(collider, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                HostLoop.Run(200);
                Assert.Equal("yard_training", scene.Player.CurrentStoryScript);
                // The action count drops from the 1 set above to 0, and the manager stays busy
                // running the activity.
                Assert.Equal(0, scene.Player.CurrentActionCount);
                Assert.True(free.IsProcessing);
            }
        }

        [Fact]
        public void APendingMainMissionComesBeforeTheActionCheckWhichComesBeforeTheActivity()
        {
            using (var scene = new FreeScene())
            {
                scene.Player.Stats.Set(GameStatType.行動次數, 1);
                var free = OpenMap(scene, out var yard);
                // With a cost of 2 against the one action the player has, the action check must
                // refuse.
                Set(yard, "_costAction", 2);

                yard.OnPositionClick();
                HostLoop.Run(60);
                var said = (GameObject)Get(Get(Get(free, "_playerSayFlowchart"), "_sayDialog"), "storyTextGO");
                // The refusal is spoken through the player-say flowchart, and the manager goes
                // back to idle.
                Assert.Equal("這會兒有些晚了，改日再說吧。", said.GetComponent<Text>().text);
                Assert.False(free.IsProcessing);

                // These writes go straight to the compiler-generated backing fields of the mission
                // properties.
                Set(scene.Missions, "<MainMissionStart>k__BackingField", true);
                // A pending mission at a different place (大門) makes a click on the yard do
                // nothing.
                Set(scene.Missions, "<MainMissionPosition>k__BackingField", PositionType.大門);
                yard.OnPositionClick();
                HostLoop.Run(60);
                Assert.False(free.IsProcessing);

                // Once the mission is at the yard, the click starts it even though actions are
                // short. No action is spent and no activity script is set, which shows the mission
                // check runs before both the action check and the activity.
                Set(scene.Missions, "<MainMissionPosition>k__BackingField", PositionType.校場);
                yard.OnPositionClick();
                HostLoop.Run(200);
                Assert.True(free.IsProcessing);
                Assert.Equal(1, scene.Player.CurrentActionCount);
                Assert.Equal("", scene.Player.CurrentStoryScript ?? "");
            }
        }

        [Fact]
        public void RandomValueSkipsTheGivenDrawsOfTheSavedSeedOnce()
        {
            using (var scene = new FreeScene())
            {
                // The saved state is expected to replay as System.Random seeded with s0, so s0 =
                // 42 is matched by a System.Random(42).
                Set(scene.Player, "_freeRandomState", new UnityRandomState { s0 = 42 });
                scene.Player.Stats.Set(GameStatType.行動次數, 1);
                var free = OpenMap(scene, out _);
                // GetRandomValue(2) throws away two draws and returns the third. The following
                // call with 0 returns the very next draw.
                var expected = new System.Random(42);
                expected.NextDouble();
                expected.NextDouble();

                Assert.Equal((float)expected.NextDouble(), free.GetRandomValue(2));
                Assert.Equal((float)expected.NextDouble(), free.GetRandomValue(0));
                // Resetting s0 to 0 shows that the saved state is consumed only once.
                Assert.Equal(0, scene.Player.FreeRandomState.s0);
            }
        }

        [Fact]
        public void TheOnlyPlaceOnTheMapIsSpokenAndUpDownSayItIsTheOnlyOne()
        {
            using (var scene = new FreeScene())
            {
                scene.Player.Stats.Set(GameStatType.行動次數, 1);
                OpenMap(scene, out _);
                // With only one place on the map, pressing Down adds a prefix saying it is the
                // only browsable item, in front of the usual place announcement.
                Settle();
                Assert.Equal("校場，行動 1", scene.Spoken());

                Keyboard.current.SetKey(Key.DownArrow, true);
                HostLoop.Step();
                Assert.Equal("只有一个可浏览项目，校場，行動 1", scene.Spoken());
            }
        }
    }
}
