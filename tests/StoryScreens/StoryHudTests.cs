/*
 * Checks the story HUD keys against objects built here: a date text over a game time, player
 * stats, a say dialog that has already spoken a line, and two status buttons. Every key goes
 * through HudKey so the presses stay spaced apart, and each result is read from world.Event(). J
 * must press only the button whose private _active flag is set.
 */
using System.Collections.Generic;
using System.Threading;
using Mortal.Core;
using Mortal.Tests.Mod;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Mortal.Tests.StoryScreens.StoryKit;

namespace Mortal.Tests.StoryScreens
{
    /// <summary>The story HUD's keys over the game's say dialog, date text, player stats and status button.</summary>
    public class StoryHudTests
    {
        static void HudKey(Key key)
        {
            Thread.Sleep(130); // the hub takes one HUD key per 120 ms
            Press(key);
        }

        /// <summary>
        /// A status button bound to Player/Status whose click activates the given object. The
        /// usable flag sets _active, so the test can tell which button J pressed by which panel
        /// opened.
        /// </summary>
        static InputButton StatusButton(string name, bool usable, GameObject opens)
        {
            InputButton input = Add<InputButton>(null, name, false);
            Button button = Button(input.transform, "状态");
            button.onClick.AddListener(() => opens.SetActive(true));
            Set(input, "_button", button);
            Set(input, "_actionPath", "Player/Status");
            Set(input, "_inputActionAsset", Actions("Player/Status"));
            Set(input, "_active", usable);
            input.gameObject.SetActive(true);
            return input;
        }

        [Fact]
        public void HudKeysSpeakDateStatusLastLineAndHelpAndJClicksTheUsableStatusButton()
        {
            using (var world = new ModWorld())
            {
                Scene(world, "System/Month_3", "三月", "System/Stage_2", "中旬");
                var stats = new List<GameStat>();
                // Stats are created from type and value pairs and put on a fresh manager data. 体力,
                // 内力 and 银两 are read as stored, and 行动次数 is read as 2/3.
                foreach (var (type, value) in new[] { (GameStatType.體力, 80), (GameStatType.內力, 40), (GameStatType.銀兩, 25), (GameStatType.行動次數, 2), (GameStatType.額外行動次數_1, 0) })
                    stats.Add(Set(Set(ScriptableObject.CreateInstance<GameStat>(), "_type", type), "_value", value));
                Set(ScriptableObject.CreateInstance<PlayerStatManagerData>(), "_stats", Set(ScriptableObject.CreateInstance<PlayerStatData>(), "_list", stats));
                var time = ScriptableObject.CreateInstance<GameTimeData>();
                // Month 3 and stage 中旬 are looked up through the System/Month_3 and System/Stage_2
                // translations and read as 三月‧中旬.
                time.GameTime = new GameTime(1, 3, MonthStageType.中旬);
                GameDateTimeText date = Add<GameDateTimeText>(null, "Date", false);
                Set(date, "_data", time);
                Set(date, "_text", Label(date.transform, ""));
                date.gameObject.SetActive(true);
                // The last said line. Y repeats it with only the part of the name before the
                // comma.
                StoryLineTests.Say(StoryLineTests.SayDialog(), "白兰,掌门", "你来了。");
                GameObject stale = new GameObject("StalePanel"), status = new GameObject("StatusPanel");
                stale.SetActive(false);
                status.SetActive(false);
                // The old button is not usable. J must leave its panel closed and open the usable
                // button's panel instead.
                StatusButton("StatusButtonOld", false, stale);
                StatusButton("StatusButton", true, status);

                HudKey(Key.T);
                Assert.Equal("selection\t三月‧中旬", world.Event());
                HudKey(Key.H);
                Assert.Equal("selection\t体力 80，内力 40，银两 25，行动次数 2/3", world.Event());
                HudKey(Key.Y);
                Assert.Equal("selection\t白兰：你来了。", world.Event());
                HudKey(Key.F1);
                Assert.Equal("selection\t剧情快捷键，T 朗读日期，H 朗读状态，Y 重复上一句，F1 朗读帮助，J 打开状态面板", world.Event());
                HudKey(Key.J);
                Assert.True(status.activeSelf);
                Assert.False(stale.activeSelf);
            }
        }
    }
}
